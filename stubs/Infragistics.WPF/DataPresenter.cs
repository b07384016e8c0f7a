// Stand-in for the control library's XamDataGrid (namespace Infragistics.Windows.DataPresenter) on WPF's
// DataGrid: DataSource is the grid's items, ActiveDataItem the selected record.
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    public class XamDataGrid : DataGrid
    {
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register(nameof(DataSource), typeof(IEnumerable), typeof(XamDataGrid),
                new PropertyMetadata(null, (d, e) => ((XamDataGrid)d).ItemsSource = (IEnumerable?)e.NewValue));

        public static readonly DependencyProperty ActiveDataItemProperty =
            DependencyProperty.Register(nameof(ActiveDataItem), typeof(object), typeof(XamDataGrid),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((XamDataGrid)d).SelectedItem = e.NewValue));

        public XamDataGrid()
        {
            IsReadOnly = true;
            SelectionMode = DataGridSelectionMode.Single;
        }

        public IEnumerable? DataSource
        {
            get => (IEnumerable?)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public object? ActiveDataItem
        {
            get => GetValue(ActiveDataItemProperty);
            set => SetValue(ActiveDataItemProperty, value);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Here ActiveDataItem just follows the selected row, while the library's grid keeps
            // the active record apart from the selection, so the two can differ there.
            SetCurrentValue(ActiveDataItemProperty, SelectedItem);
        }
    }
}
