/*
 * Renders one named group of recent files: a header showing the group name and a list filled from
 * the view model's RecentFiles collection. The view model usually arrives as the DataContext and
 * is copied into ViewModel. The one-way bindings read from it while the control is active.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for RecentFileGroupView.xaml
    /// </summary>
    public partial class RecentFileGroupView : UserControl, IViewFor<RecentFileGroupViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(RecentFileGroupViewModel), typeof(RecentFileGroupView));

        public RecentFileGroupView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) => ViewModel = e.NewValue as RecentFileGroupViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.HeaderText.Text));
                // The list's ItemsSource is replaced when RecentFiles is reassigned, but changes
                // inside the collection show up only if it raises collection-change notifications.
                d(this.OneWayBind(ViewModel, vm => vm.RecentFiles, v => v.RecentFilesList.ItemsSource));
            });
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (RecentFileGroupViewModel)value; }
        }

        public RecentFileGroupViewModel ViewModel
        {
            get { return (RecentFileGroupViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
    }
}
