/*
 * Shows a directory's name and handles dropping this item onto another directory view or a
 * working-directory view. On drop, the destination is the target's FullPath joined with this
 * item's FileName. Drops on any other target, or ones that resolve to this item's own path, do
 * nothing. Holding either Ctrl key at drop time copies, and otherwise the item is moved.
 */
using System.IO;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;

using Infragistics.DragDrop;

using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl;

/// <summary>
/// Interaction logic for DirectoryInfoView.xaml
/// </summary>
public partial class DirectoryInfoView : ReactiveUserControl<DirectoryInfoViewModel>
{

    public DirectoryInfoView()
    {
        InitializeComponent();
        this.WhenActivated((CompositeDisposable cleanup) =>
        {
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanup);

            this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameText.Text).DisposeWith(cleanup);
        });
    }

    private void DragSource_OnDrop(object sender, DropEventArgs e)
    {
        // The case-insensitive check skips drops onto the item's own parent: a parent FullPath of
        // repo\a plus FileName b gives repo\a\b, which equals this item's FullPath.
        if (!TryGetDestination(e.DropTarget, out string destination) ||
            destination.EqualsIgnoreCase(ViewModel?.FullPath))
        {
            return;
        }

        if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
            Keyboard.IsKeyDown(Key.RightCtrl))
        {
            // Ctrl key is down - copy
            ViewModel?.Copy(destination);
        }
        else
        {
            // Move
            ViewModel?.Move(destination);
        }
    }

    private bool TryGetDestination(UIElement dropTarget, out string result)
    {
        // Only these two view types give a destination, and each takes the base folder from its
        // own view model's FullPath.
        if (dropTarget is DirectoryInfoView directoryView)
        {
            result = Path.Combine(directoryView.ViewModel!.FullPath, ViewModel!.FileName);
            return true;
        }
        
        if (dropTarget is WorkingDirectoryView workingDirectoryView)
        {
            result = Path.Combine(workingDirectoryView.ViewModel!.FullPath, ViewModel!.FileName);
            return true;
        }

        result = string.Empty;
        return false;
    }
}
