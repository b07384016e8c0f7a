/*
 * Code-behind for a WPF control that displays the recent-file groups by binding the view model's
 * RecentFiles to the RecentFileGroupsList's items. The ViewModel dependency property and the
 * DataContext are kept in step in both directions. All bindings are created once in the
 * constructor rather than per activation, so they stay attached for the control's whole lifetime.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    public partial class RecentFileListView : UserControl, IViewFor<RecentFileListViewModel>
    {
        public RecentFileListView()
        {
            InitializeComponent();

            // Ensures that if the view is non-reactively bound to a View Model, the
            // reactive binding gets fired too
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as RecentFileListViewModel;
            // Pushes ViewModel into DataContext. The DataContextChanged handler above pushes back,
            // but WPF raises no change when a property is set to its current value, so the round
            // trip stops after one pass.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext);
            this.OneWayBind(ViewModel, vm => vm.RecentFiles, v => v.RecentFileGroupsList.ItemsSource);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (RecentFileListViewModel)value;
        }

        public RecentFileListViewModel ViewModel
        {
            get => (RecentFileListViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(RecentFileListViewModel), typeof(RecentFileListView));
    }
}
