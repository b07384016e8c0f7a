using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for CodeViewerView.xaml
    /// </summary>
    public partial class CodeViewerView : ReactiveWindow<CodeViewerViewModel>
    {
        public CodeViewerView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.Close, v => v.OkButton.Command));
                d(this.OneWayBind(ViewModel, vm => vm.Copy, v => v.CopyButton.Command));

                d(this.Bind(ViewModel, vm => vm.Code, v => v.Code.Text));

                d(this.Bind(ViewModel, vm => vm.Splatting, v => v.SplattinCheckBox.IsChecked));
                
                // Two-way, so when the view model sets DialogResult, WPF closes a window opened
                // with ShowDialog.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }
    }
}
