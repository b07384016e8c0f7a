using System.Windows;
using Evmeto.RunbookStudio.ViewModels;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views
{
    /// <summary>
    /// The program's message box: the caption as title, an icon, the message and the buttons the
    /// view model asks for.
    /// </summary>
    public partial class MessageBoxView : ReactiveWindow<MessageBoxViewModel>
    {
        public MessageBoxView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // The icon binds to IconUri through this DataContext.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Caption, v => v.Title));
                d(this.OneWayBind(ViewModel, vm => vm.Message, v => v.MessageText.Text));

                d(this.OneWayBind(ViewModel, vm => vm.DefaultButtonText, v => v.DefaultButton.Content));
                d(this.OneWayBind(ViewModel, vm => vm.ShowNoButton, v => v.NoButton.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));
                d(this.OneWayBind(ViewModel, vm => vm.ShowCancelButton, v => v.CancelButton.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));

                d(this.BindCommand(ViewModel, vm => vm.Default, v => v.DefaultButton));
                d(this.BindCommand(ViewModel, vm => vm.No, v => v.NoButton));
                d(this.BindCommand(ViewModel, vm => vm.Cancel, v => v.CancelButton));

                // Two-way: each command sets DialogResult, which closes the box.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }
    }
}
