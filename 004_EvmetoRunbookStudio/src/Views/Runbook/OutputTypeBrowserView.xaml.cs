/*
 * A dialog window for picking an output type from a tree. When the tree's active node changes,
 * that node's data becomes ViewModel.SelectedItem. The OK button and a double click on the tree
 * both run SaveAndClose. DialogResult is bound two-way, so the view model can close the dialog
 * through it.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using Evmeto.RunbookStudio.ViewModels.Runbook;

using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for OutputTypeBrowserView.xaml
    /// </summary>
    public partial class OutputTypeBrowserView : Window, IViewFor<OutputTypeBrowserViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(OutputTypeBrowserViewModel), typeof(OutputTypeBrowserView));

        object? IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (OutputTypeBrowserViewModel?)value;
        }

        public OutputTypeBrowserViewModel? ViewModel
        {
            get => (OutputTypeBrowserViewModel?)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);

        }

        public OutputTypeBrowserView()
        {
            InitializeComponent();
            // If ViewModel is null, the assignment is skipped. If no node is active, or the node's
            // data is not an OutputTypeViewModel, SelectedItem becomes null.
            Browser.ActiveNodeChanged += (_, e) => ViewModel?.SelectedItem = e.NewActiveTreeNode?.Data as OutputTypeViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.OutputTypes, v => v.Browser.ItemsSource));
                // Binding Command directly lets the button enable or disable itself from the
                // command's CanExecute.
                d(this.OneWayBind(ViewModel, vm => vm.SaveAndClose, v => v.OkButton.Command));
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }

        private void Browser_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Sends a single value into the command, which runs SaveAndClose once, and only if it
            // can execute at that moment.
            Observable.Return(Unit.Default).InvokeCommand(ViewModel, x => x.SaveAndClose);
        }
    }
}
