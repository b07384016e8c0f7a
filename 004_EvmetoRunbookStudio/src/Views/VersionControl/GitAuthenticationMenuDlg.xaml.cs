/*
 * A user control for the Git authentication menu. Its only logic keeps DataContext equal to the
 * view model while the control is active, so the XAML bindings resolve against it.
 */
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class GitAuthenticationMenuView : ReactiveUserControl<GitAuthenticationMenuViewModel>
    {
        public GitAuthenticationMenuView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext));
            });
        }
    }
}
