/*
 * Binds one changed-file row in the version control panel to its view model. It shows the relative
 * path and the file status, with the status drawn as text, a colour and a tooltip description. It
 * wires the context-menu items to the view model's commands and two-way binds the staging checkbox
 * to IsSelected. Every binding is created when the control activates and is disposed through the d
 * callback when it deactivates.
 */
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables.Fluent;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Shared.Helpers;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class FileChangeView : ReactiveUserControl<FileChangeViewModel>
    {
        public FileChangeView()
        {
            InitializeComponent();

            // A ContextMenu sits outside the control's visual tree, so it gets this control's name
            // scope here. That lets names registered in the control be resolved from inside
            // FileStatusContextMenu.
            NameScope.SetNameScope(FileStatusContextMenu, NameScope.GetNameScope(this));

            this.WhenActivated(d =>
            {
                // Keeping DataContext in step with ViewModel lets plain XAML bindings in the
                // template reach the same view model as these code bindings.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel,
                    vm => vm.RelativePath,
                    v => v.FileNameText.Text));

                d(this.OneWayBind(ViewModel,
                    vm => vm.Status,
                    v => v.FileStatusText.Text,
                    vmToViewConverterOverride: new GitFileStatusToStringConverter()));

                d(this.OneWayBind(ViewModel,
                    vm => vm.Status,
                    v => v.FileStatusText.Foreground,
                    vmToViewConverterOverride: new GitFileStatusToBrushConverter()));

                // The tooltip is converted inline with GetDescription rather than through a
                // converter class.
                d(this.OneWayBind(ViewModel,
                    vm => vm.Status,
                    v => v.FileStatusText.ToolTip,
                    x => x.GetDescription()));

                d(this.BindCommand(ViewModel,
                    vm => vm.ShowInFolder,
                    v => v.ShowInFolderMenuItem));

                d(this.BindCommand(ViewModel,
                    vm => vm.DiscardChanges,
                    v => v.DiscardChangesMenuItem));

                // The discard item is collapsed, not just disabled, whenever the command cannot
                // run. It is re-evaluated on every CanExecute emission.
                d(this.WhenAnyObservable(x => x.ViewModel.DiscardChanges.CanExecute)
                    .Select(x => x ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, x => x.DiscardChangesMenuItem.Visibility));

                d(this.BindCommand(ViewModel,
                    vm => vm.CopyPathToClipboard,
                    v => v.CopyPathToClipbardhMenuItem));

                d(this.BindCommand(ViewModel,
                    vm => vm.Open,
                    v => v.OpenMenuItem));

                d(this.BindCommand(ViewModel,
                    vm => vm.Delete,
                    v => v.DeleteMenuItem));

                // Two-way: ticking or clearing the checkbox writes IsSelected back to the view
                // model.
                d(this.Bind(ViewModel,
                    vm => vm.IsSelected,
                    v => v.StagedCheckBox.IsChecked));

            });
        }
    }
}
