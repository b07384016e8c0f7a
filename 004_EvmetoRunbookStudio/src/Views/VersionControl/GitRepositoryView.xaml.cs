/*
 * Renders one repository entry: name, path and last-opened time as text, a pin toggle, and menu
 * items and a button wired to the view model's commands. IViewFor is implemented by hand over a
 * ViewModel dependency property, so ReactiveUI's binding helpers work on a plain UserControl.
 * Every binding is made on activation and disposed on deactivation.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables.Fluent;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitRepositoryView.xaml
    /// </summary>
    public partial class GitRepositoryView : UserControl, IViewFor<GitRepositoryViewModel>
    {
        /// <summary>
        /// Backing store for ViewModel, registered as a dependency property so WPF raises change
        /// notifications for it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(GitRepositoryViewModel), typeof(GitRepositoryView));

        public GitRepositoryView()
        {
            InitializeComponent();

            DataContextChanged += (s, e) => ViewModel = e.NewValue as GitRepositoryViewModel;

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.CopyPathToClipboard, v => v.CopyToClipboardMenuItem).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.Open, v => v.OpenMenuItem).DisposeWith(disposables);
                // Open is bound to both the menu item and the button, so either one runs the same
                // command.
                this.BindCommand(ViewModel, vm => vm.Open, v => v.OpenButton).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.OpenFileLocation, v => v.OpenLocationMenuItem).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.Remove, v => v.RemoveMenuItem).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.Pin, v => v.PinMenuItem).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.Unpin, v => v.UnpinMenuItem).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.RemoveUnpinned, v => v.RemoveUnpinnedMenuItem).DisposeWith(disposables);

                // This is a two-way binding. Toggling PinButton writes IsPinned back to the view
                // model.
                this.Bind(ViewModel, vm => vm.IsPinned, v => v.PinButton.IsChecked).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameText.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Path, v => v.PathText.Text).DisposeWith(disposables);
                // LastOpened is nullable, and null yields null text. A time of 14:07 shows as 2:07
                // PM after a year-month-day date, in invariant culture whatever the user's locale.
                this.OneWayBind(ViewModel, vm => vm.LastOpened, v => v.LastOpenedText.Text,
                    x => x?.ToString("yyyy-MM-dd h:mm tt", CultureInfo.InvariantCulture)).DisposeWith(disposables);
            });
        }

        public GitRepositoryViewModel ViewModel
        {
            get => (GitRepositoryViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// The non-generic setter casts, so a value of another type throws InvalidCastException,
        /// while null passes through.
        /// </summary>
        object? IViewFor.ViewModel { get => ViewModel; set => ViewModel = (GitRepositoryViewModel)value; }

        /// <summary>
        /// Raises a routed Click event on OpenButton, so handlers listening for that button's Click
        /// run as if it were pressed.
        /// </summary>
        private void XamMenuItem_OnClick(object? sender, EventArgs e)
        {
          OpenButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
    }
}
