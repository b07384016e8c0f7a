/*
 * On each activation, wires the window's controls to its view model and hands every binding to d,
 * so they are disposed on deactivation. The displayed fields flow one way, the new name flows both
 * ways with validation, and OK runs SaveAndClose, whose DialogResult binding lets the view model
 * close the window.
 */
using System.Windows;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Dialog that renames a local branch; the tracked branch is shown only for a tracking branch.
    /// </summary>
    public partial class RenameGitBranchView : ReactiveWindow<RenameGitBranchViewModel>
    {
        public RenameGitBranchView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.CurrentName, v => v.CurrentNameText.Text));
                d(this.OneWayBind(ViewModel, vm => vm.Tracking, v => v.TrackingText.Text));
                // IsTracking false collapses the tracking panel, so it takes no space instead of
                // leaving an empty gap.
                d(this.OneWayBind(ViewModel, vm => vm.IsTracking, v => v.TrackingInfo.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));

                d(this.Bind(ViewModel, vm => vm.NewName, v => v.NewNameField.Text));
                d(this.BindValidation(ViewModel, vm => vm.NewName, v => v.NewNameField));

                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }
    }
}
