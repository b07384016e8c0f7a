/*
 * Shows the menu for starting a new runbook: five buttons, each wired to one creation command on
 * the view model. The view model arrives either through DataContext or through the ViewModel
 * property, and while the control is active each is kept in step with the other, so the commands
 * bind against whichever one was set.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for NewRunbookMenuView.xaml
    /// </summary>
    public partial class NewRunbookMenuView : UserControl, IViewFor<NewRunbookMenuViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(NewRunbookMenuViewModel), typeof(NewRunbookMenuView));

        public NewRunbookMenuView()
        {
            InitializeComponent();
            // A DataContext of any other type leaves ViewModel null, because the as cast yields
            // null rather than throwing.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as NewRunbookMenuViewModel;

            this.WhenActivated(d =>
            {
                // Each binding is passed to d so that it is disposed when the view deactivates,
                // and recreated on the next activation.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.BindCommand(ViewModel, vm => vm.NewGraphPowerShellRunbook, v => v.GraphPowerShellRunbookButton));
                d(this.BindCommand(ViewModel, vm => vm.NewGraphPowerShellWorkflowRunbook, v => v.GraphPowerShellWorkflowButton));
                d(this.BindCommand(ViewModel, vm => vm.NewPowerShellRunbook, v => v.PowerShellButton));
                d(this.BindCommand(ViewModel, vm => vm.NewPowerShellWorkflowRunbook, v => v.PowerShellWorkflowButton));
                d(this.BindCommand(ViewModel, vm => vm.NewPythonRunbook, v => v.PythonRunbookButton));
            });
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (NewRunbookMenuViewModel)value; }
        }

        public NewRunbookMenuViewModel ViewModel
        {
            get { return (NewRunbookMenuViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
    }
}
