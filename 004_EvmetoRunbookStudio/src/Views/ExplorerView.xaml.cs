/*
 * Code-behind for the explorer panel bar. While active it mirrors ViewModel into DataContext,
 * feeds Panels to the bar's groups, and two-way binds SelectedPanelIndex to the selected group,
 * converting with GetGroupAt and IndexOf.
 */
using System.Linq;
using Infragistics.Windows.OutlookBar;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views
{
    /// <summary>
    ///     Interaction logic for ExplorerView.xaml
    /// </summary>
    public partial class ExplorerView : ReactiveUserControl<ViewModels.VersionControl.ExplorerViewModel>
    {
        public ExplorerView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Panels, v => v.OutlookBar.GroupsSource));
                d(this.Bind(ViewModel, vm => vm.SelectedPanelIndex,
                    v => v.OutlookBar.SelectedGroup, GetGroupAt, IndexOf));
            });
        }

        private OutlookBarGroup GetGroupAt(int index)
        {
            var count = OutlookBar.Groups.Count;
            // -1 or an index past the end gives no group; with 3 groups, index 3 gives null and
            // index 1 gives the second group.
            return index == -1 || count <= index
                ? null
                : OutlookBar.Groups?.ElementAt(index);
        }

        private int IndexOf(OutlookBarGroup group)
        {
            // A group not in the collection gives -1, which GetGroupAt maps back to null.
            return OutlookBar.Groups.IndexOf(group);
        }
    }
}
