/*
 * Hosts the About dialog and ties its controls to an AboutViewModel through ReactiveUI bindings.
 * The bindings are made inside WhenActivated, so they exist only while the window is active. The
 * view model sets DialogResult, and the window closes through the two-way DialogResult binding.
 * The support hyperlink is routed to a view model command rather than navigating on its own.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for AboutRunbookStudioView.xaml
    /// </summary>
    public partial class AboutRunbookStudioView : Window, IViewFor<AboutViewModel>
    {
        /// <summary>
        /// Dependency property that stores ViewModel, so the value can be set or bound like any WPF
        /// property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(AboutViewModel), typeof(AboutRunbookStudioView));

        public AboutRunbookStudioView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Copies ViewModel into DataContext so the XAML bindings use the same object. No
                // handler here reads DataContext back, so the caller has to set ViewModel.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                // Two-way binding. When the view model sets DialogResult, the window's
                // DialogResult is set too, and WPF closes a window that was opened with
                // ShowDialog.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
                d(this.OneWayBind(ViewModel, vm => vm.FileVersion, v => v.Version.Text));
                d(this.OneWayBind(ViewModel, vm => vm.LicenseTerms, v => v.LicenseTermsTextBox.Document));
                d(this.OneWayBind(
                    ViewModel, 
                    vm => vm.ThirdPartyNotices, 
                    v => v.ThirdPartyNoticesLink.Command));

                d(this.OneWayBind(ViewModel, vm => vm.Close, v => v.Ok.Command));
            });
        }

        public AboutViewModel ViewModel
        {
            get { return (AboutViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (AboutViewModel)value; }
        }

        private void Support_OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Sends a single Unit to OpenSupportWebPage. InvokeCommand runs the command only if it
            // can execute. Marking the event handled stops it from bubbling further.
            Observable.Return(Unit.Default).InvokeCommand(ViewModel, x=>x.OpenSupportWebPage);
            e.Handled = true;
        }
    }
}
