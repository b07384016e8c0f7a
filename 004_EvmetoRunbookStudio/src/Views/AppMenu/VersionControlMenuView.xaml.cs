using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Version control page of the application menu: the buttons switch the panel beside them
    /// between git profiles and git authentication.
    /// </summary>
    public partial class VersionControlMenuView : ReactiveUserControl<VersionControlMenuViewModel>
    {
        public VersionControlMenuView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.BindCommand(ViewModel, vm => vm.Profiles, v => v.ProfilesButton));
                d(this.BindCommand(ViewModel, vm => vm.Authentication, v => v.AuthenticationButton));
                d(this.OneWayBind(ViewModel, vm => vm.CurrentPanel, v => v.CurrentPanel.ViewModel));
            });
        }
    }
}
