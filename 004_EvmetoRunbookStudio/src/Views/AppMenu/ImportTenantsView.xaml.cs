/*
 * Connects the tenant import dialog's controls to its view model, only while the window is active.
 * Each binding is added to the activation's disposable set, so it is torn down when the window
 * deactivates. The file path text, the overwrite checkbox and the dialog result sync both ways,
 * and two buttons run the view model's browse and save commands.
 */
using System.Reactive.Disposables.Fluent;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Microsoft.Win32;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu;

public partial class ImportTenantsView : ReactiveWindow<ImportTenantsViewModel>
{
    public ImportTenantsView()
    {
        InitializeComponent();

        this.WhenActivated(
            cleanUp =>
            {
                // Pointing DataContext at the view model lets any binding written in the XAML
                // resolve against the same object.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel,
                        vm => vm.FilePath,
                        v => v.FilePathBox.Text)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel,
                        vm => vm.Overwrite,
                        v => v.OvewrwriteBox.IsChecked)
                    .DisposeWith(cleanUp);

                // This binding runs both ways, so a result set by the view model reaches
                // Window.DialogResult, and WPF closes a window shown with ShowDialog once that is
                // set.
                this.Bind(ViewModel,
                        vm => vm.DialogResult,
                        v => v.DialogResult)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel,
                        vm => vm.Browse,
                        v => v.BrowseButton)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel,
                        vm => vm.SaveAndClose,
                        v => v.OkButton)
                    .DisposeWith(cleanUp);
            }
        );
    }
}
