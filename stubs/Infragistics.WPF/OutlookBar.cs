// Stand-in for the control library's XamOutlookBar (namespace Infragistics.Windows.OutlookBar) on WPF's
// TabControl: one OutlookBarGroup (a TabItem) per item of GroupsSource, kept in step with it, showing the
// item's view (a ReactiveUI ViewModelViewHost), and the selected group.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace Infragistics.Windows.OutlookBar
{
    /// <summary>
    /// XamOutlookBar is a TabControl here, with the tabs along the bottom, rather than the
    /// library's stacked group buttons with an overflow area.
    /// </summary>
    public class XamOutlookBar : TabControl
    {
        public static readonly DependencyProperty GroupsSourceProperty =
            DependencyProperty.Register(nameof(GroupsSource), typeof(IEnumerable), typeof(XamOutlookBar),
                new PropertyMetadata(null, OnGroupsSourceChanged));

        public static readonly DependencyProperty SelectedGroupProperty =
            DependencyProperty.Register(nameof(SelectedGroup), typeof(OutlookBarGroup), typeof(XamOutlookBar),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((XamOutlookBar)d).SelectedItem = e.NewValue));

        public XamOutlookBar()
        {
            TabStripPlacement = Dock.Bottom;
            ItemsSource = Groups;
        }

        public ObservableCollection<OutlookBarGroup> Groups { get; } = new ObservableCollection<OutlookBarGroup>();

        public IEnumerable? GroupsSource
        {
            get => (IEnumerable?)GetValue(GroupsSourceProperty);
            set => SetValue(GroupsSourceProperty, value);
        }

        public OutlookBarGroup? SelectedGroup
        {
            get => (OutlookBarGroup?)GetValue(SelectedGroupProperty);
            set => SetValue(SelectedGroupProperty, value);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SetCurrentValue(SelectedGroupProperty, SelectedItem as OutlookBarGroup);
        }

        private static void OnGroupsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bar = (XamOutlookBar)d;
            if (e.OldValue is INotifyCollectionChanged oldSource)
                oldSource.CollectionChanged -= bar.OnGroupsSourceCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newSource)
                newSource.CollectionChanged += bar.OnGroupsSourceCollectionChanged;
            bar.RebuildGroups();
        }

        private void OnGroupsSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            RebuildGroups();
        }

        /// <summary>
        /// Every source change rebuilds all groups, so groups made from source items become new
        /// objects with new views. The selection is carried over by matching Header.
        /// </summary>
        private void RebuildGroups()
        {
            object? selectedData = SelectedGroup?.Header;
            Groups.Clear();
            if (GroupsSource == null)
                return;

            foreach (object item in GroupsSource)
                Groups.Add(item as OutlookBarGroup ?? new OutlookBarGroup { Header = item, Content = new ViewModelViewHost { ViewModel = item } });

            SelectedGroup = Groups.FirstOrDefault(group => Equals(group.Header, selectedData));
        }
    }

    public class OutlookBarGroup : TabItem
    {
    }
}
