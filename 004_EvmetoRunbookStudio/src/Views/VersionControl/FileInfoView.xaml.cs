/*
 * Shows one file entry with an icon and name, and turns user gestures into view-model actions.
 * Dropping the entry onto a directory view or working-directory view copies it there if Ctrl is
 * held, and moves it otherwise. A double-click runs Open and the Delete key runs Delete. All
 * bindings exist only while the control is activated and are disposed with it.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables.Fluent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.DragDrop;
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class FileInfoView : ReactiveUserControl<FileInfoViewModel>
    {
        public FileInfoView()
        {
            InitializeComponent();

            // DataContext is kept pointing at the view model so that the XAML's own bindings
            // resolve against the same object the code-behind uses.
            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                // The converter receives the full path, not the name, and produces the image
                // source shown as the file's icon.
                this.OneWayBind(ViewModel,
                        vm => vm.FullPath,
                        v => v.Image.Source,
                        null,
                        new FileExtensionToImageSourceTypeConverter())
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel,
                        vm => vm.Name,
                        v => v.NameText.Text)
                    .DisposeWith(cleanUp);
            });
        }

        /// <summary>
        /// The handler returns without acting when there is no view model, when the target is not a
        /// folder view, or when the computed destination is the file's own path.
        /// </summary>
        private void DragSource_OnDrop(object sender, DropEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            if (!TryGetDestination(e.DropTarget, out var destination))
            {
                return;
            }

            // The comparison ignores case. A file at C:\Repo\a.txt dropped onto the view for
            // C:\Repo yields C:\Repo\a.txt, matches its own path, and nothing happens.
            if (destination.Equals(
                    ViewModel.FullPath,
                    StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Either Ctrl key selects copy; without one, the file is moved.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                Keyboard.IsKeyDown(Key.RightCtrl))
            {
                ViewModel.Copy(destination);
            }
            else
            {
                ViewModel.Move(destination);
            }
        }
        
        private void FileInfoView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click runs Open once through InvokeCommand, which checks CanExecute first,
            // so only runbook files are opened.
            Observable.Return(Unit.Default).InvokeCommand(ViewModel, x => x.Open).Dispose();
        }

        /// <summary>
        /// Subscribing is what starts the Delete command; nothing runs when the view model is null.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                ViewModel?.Delete.Execute().Subscribe().Dispose();
            }
        }

        /// <summary>
        /// The drop target's folder path is combined with this file's name, so C:\Repo\docs and
        /// a.txt give C:\Repo\docs\a.txt. Any other target type yields an empty string and false.
        /// </summary>
        private bool TryGetDestination(UIElement dropTarget, out string result)
        {
            if (dropTarget is DirectoryInfoView directoryView)
            {
                result = Path.Combine(directoryView.ViewModel.FullPath, ViewModel.FileName);
                return true;
            }
            
            if (dropTarget is WorkingDirectoryView workingDirectoryView)
            {
                result = Path.Combine(workingDirectoryView.ViewModel.FullPath, ViewModel.FileName);
                return true;
            }

            result = string.Empty;
            return false;
        }
    }
}
