/*
 * Shows the open-file menu: a browse button bound to the view model's command, and a nested
 * Details view that gets its own view model from this one. No handler here copies DataContext into
 * ViewModel, so the ViewModel property must be set directly for the bindings to have a source.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for OpenMenuView.xaml
    /// </summary>
    public partial class OpenMenuView : UserControl, IViewFor<OpenMenuViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(OpenMenuViewModel), typeof(OpenMenuView));

        public OpenMenuView()
        {
            InitializeComponent();


            // This handler fires on both showing and hiding, so the recent-files button is checked
            // again each time the menu reappears.
            this.IsVisibleChanged += (s, e) =>
                                         {
                                             RecentFilesButton.IsChecked = true;
                                         };

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, v => v.Details, v => v.Details.ViewModel));
                d(this.BindCommand(ViewModel, vm => vm.Browse, v => v.BrowseButton));
            });
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (OpenMenuViewModel)value; }
        }

        public OpenMenuViewModel ViewModel
        {
            get { return (OpenMenuViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
    }
}
