/*
 * Code-behind that, while active, mirrors ViewModel into DataContext, shows the view model's
 * Groups in the bar and two-way binds SelectedGroupIndex to the selected group through GetGroupAt
 * and IndexOf.
 */
using System.Linq;
using Infragistics.Windows.OutlookBar;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views;

public partial class GroupCollectionView : ReactiveUserControl<ViewModels.GroupCollectionViewModel>
{
    public GroupCollectionView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.OneWayBind(ViewModel, vm => vm.Groups, v => v.Groups.GroupsSource));
            d(this.Bind(ViewModel, vm => vm.SelectedGroupIndex,
                v => v.Groups.SelectedGroup, GetGroupAt, IndexOf));
        });
    }

    private OutlookBarGroup GetGroupAt(int index)
    {
        var count = Groups.Groups.Count;
        // -1 or an index at or past the count selects nothing; with 2 groups, index 2 gives null.
        return index == -1 || count <= index
            ? null
            : Groups.Groups?.ElementAt(index);
    }

    private int IndexOf(OutlookBarGroup group)
    {
        return Groups.Groups.IndexOf(group);
    }
}
