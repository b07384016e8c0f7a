using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Panel listing the git profiles, each shown by its own view, with a button to add one.
    /// </summary>
    public partial class GitProfilesView : ReactiveUserControl<GitProfilesViewModel>
    {
        public GitProfilesView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Profiles, v => v.ProfilesList.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.SelectedItem, v => v.ProfilesList.SelectedItem));
                d(this.BindCommand(ViewModel, vm => vm.Add, v => v.AddButton));
            });
        }
    }
}
