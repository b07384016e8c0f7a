/*
 * Code-behind for one recent-file entry, showing its name, path, last-opened time and a
 * runbook-type icon, with a pin toggle and menu commands. The ViewModel property and the
 * DataContext mirror each other. Bindings are made inside WhenActivated, so they exist only while
 * the view is active. A separate click handler on a menu item routes into the same Open command as
 * the main button.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    public partial class RecentFileView : System.Windows.Controls.UserControl, IViewFor<RecentFileViewModel>
    {
        public RecentFileView()
        {
            InitializeComponent();

            // Ensures that if the view is non-reactively bound to a View Model, the
            // reactive binding gets fired too
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as RecentFileViewModel;

            // Each binding is passed to d, so it is disposed when the view deactivates, and a
            // later activation creates fresh bindings.
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.FilePath, v => v.RunbookTypeImage.ToolTip));
                d(this.OneWayBind(ViewModel, vm => vm.FilePath, v => v.FilePathText.ToolTip));
                d(this.OneWayBind(ViewModel, vm => vm.FilePath, v => v.NameText.ToolTip));
                // GetImageSource converts the runbook type into the icon. Types without a mapped
                // image give null, which leaves the image empty.
                d(this.OneWayBind(ViewModel, vm => vm.RunbookType, v => v.RunbookTypeImage.Source, GetImageSource));
                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameText.Text));
                d(this.OneWayBind(ViewModel, vm => vm.FilePath, v => v.FilePathText.Text));
                // Times are formatted with the invariant culture, so 14:05 shows as "2:05 PM"
                // whatever the user's locale. A null LastOpened gives null text through the ?.
                // operator.
                d(this.OneWayBind(ViewModel, vm => vm.LastOpened, v => v.LastOpenedText.Text, x => x?.ToString("yyyy-MM-dd h:mm tt", System.Globalization.CultureInfo.InvariantCulture)));

                d(this.BindCommand(ViewModel, vm => vm.Open, v => v.MenuButton));
                d(this.BindCommand(ViewModel, vm => vm.OpenFileLocation, v => v.OpenFileLocationMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.CopyPathToClipboard, v => v.CopyPathMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.RemoveFromList, v => v.RemoveFromListMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.ClearUnpinned, v => v.ClearUnpinnedMenuItem));
                // This is the only two-way binding here: toggling PinButton writes IsPinned back
                // to the view model, and view-model changes update the button.
                d(this.Bind(ViewModel, vm => vm.IsPinned, v => v.PinButton.IsChecked));
            });
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (RecentFileViewModel)value;
        }

        public RecentFileViewModel ViewModel
        {
            get => (RecentFileViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// A BitmapImage is created only when a URI exists, so unmapped types produce no image
        /// load.
        /// </summary>
        private static ImageSource? GetImageSource(AutomationRunbookType runbookType)
        {
            var imageUrl = GetRunbookTypeImageUrl(runbookType);
            return imageUrl is null ? null : new BitmapImage(imageUrl);
        }

        /// <summary>
        /// Maps runbook types to pack URIs of embedded 32x32 images, several types sharing one
        /// icon. Any type not listed falls to the discard arm and returns null.
        /// </summary>
        private static Uri? GetRunbookTypeImageUrl(AutomationRunbookType runbookType)
        {
            return runbookType switch
            {
                AutomationRunbookType.GraphPowerShell => new Uri("/Evmeto.RunbookStudio;component/Images/GraphPowerShell_32x32.png", UriKind.Relative),
                AutomationRunbookType.PowerShell or AutomationRunbookType.PowerShell72 or AutomationRunbookType.PowerShell7 => new Uri("/Evmeto.RunbookStudio;component/Images/PowerShell_32x32.png", UriKind.Relative),
                AutomationRunbookType.Graph or AutomationRunbookType.GraphPowerShellWorkflow => new Uri("/Evmeto.RunbookStudio;component/Images/GraphPowerShellWorkflow_32x32.png", UriKind.Relative),
                AutomationRunbookType.Script or AutomationRunbookType.PowerShellWorkflow => new Uri("/Evmeto.RunbookStudio;component/Images/PowerShellWorkflow_32x32.png", UriKind.Relative),
                AutomationRunbookType.Python2 or AutomationRunbookType.Python3 => new Uri("/Evmeto.RunbookStudio;component/Images/Python2_32x32.png", UriKind.Relative),
                _ => null
            };
        }

        /// <summary>
        /// Raises a Click routed event on MenuButton, so a menu click runs whatever MenuButton's
        /// bound Open command does, without a second command binding.
        /// </summary>
        private void XamMenuItem_OnClick(object sender, EventArgs e)
        {
            MenuButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(RecentFileViewModel), typeof(RecentFileView));
    }
}
