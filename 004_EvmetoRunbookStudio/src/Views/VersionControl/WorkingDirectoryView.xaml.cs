/*
 * Shows a repository's working directory as a tree bound to the view model's Children and routes
 * user actions on it to view model commands. The tree's active node supplies ActiveItem, which the
 * clipboard commands, the Delete key and the per-node menu items act on; a right click selects the
 * node under the mouse before the menu opens. Renaming is a round trip: the view model raising
 * IsEditing puts the active node into edit mode, and leaving edit mode sets IsEditing back to
 * false. The context menu is rebuilt on every opening from the active item's type plus
 * repository-wide commands.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl;

public partial class WorkingDirectoryView : ReactiveUserControl<WorkingDirectoryViewModel>
{
    public WorkingDirectoryView()
    {
        InitializeComponent();

        this.WhenActivated(
            cleanUp =>
            {
                // Skip(1) drops the value WhenAnyValue emits at activation, so only later changes
                // of IsEditing, filtered by WhereTrue, can put the active node into edit mode.
                this.WhenAnyValue(x => x.ViewModel.IsEditing)
                    .Skip(1)
                    .WhereTrue()
                    .Subscribe(
                        x =>
                        {
                            var node = WorkingTree.ActiveNode;

                            WorkingTree.EnterEditMode(node);
                        })
                    .DisposeWith(cleanUp);

                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, y => y.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(
                        this.ViewModel,
                        vm => vm.Children,
                        v => v.WorkingTree.ItemsSource)
                    .DisposeWith(cleanUp);
            });
    }

    private void OnCopyCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        // Copy and Cut are offered only while a tree item is active.
        e.CanExecute = ViewModel?.ActiveItem != null;
    }

    private void OnCopyExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        ViewModel?.Copy.Execute(Unit.Default).Subscribe().Dispose();
    }

    private void OnCutCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = ViewModel?.ActiveItem != null;
    }

    private void OnCutExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        ViewModel?.Cut.Execute().Subscribe().Dispose();
    }

    private async void OnPasteCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        // Takes the first value that Paste's CanExecute observable yields; the result is false
        // when there is no view model.
        e.CanExecute = ViewModel != null && await ViewModel.Paste.CanExecute.FirstAsync();
    }

    private void OnPasteExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        ViewModel?.Paste.Execute().Subscribe().Dispose();
    }

    /// <summary>
    /// The active node's item is the view model's ActiveItem, which Cut, Copy, Paste and Delete
    /// act on.
    /// </summary>
    private void WorkingTree_OnActiveNodeChanged(object sender, ActiveNodeChangedEventArgs e)
    {
        e.NewActiveTreeNode?.IsSelected = true;
        // No active node, or one whose data is not a FileSystemInfoViewModel, sets ActiveItem to
        // null, which disables Copy and Cut.
        ViewModel?.ActiveItem = e.NewActiveTreeNode?.Data as FileSystemInfoViewModel;
    }

    /// <summary>
    /// A right click makes the node under the mouse the active one, so the context menu opens
    /// for that node.
    /// </summary>
    private void WorkingTree_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Walks up from the clicked visual to the enclosing tree node; a click outside any node
        // changes nothing.
        if ((e.OriginalSource as Visual).FindAncestor(x => x is XamDataTreeNode) is XamDataTreeNode node)
        {
            node.IsSelected = true;
        }
    }

    /// <summary>
    /// The menu is rebuilt each time it opens: the active node's commands, then those of the
    /// repository's working directory.
    /// </summary>
    private void NodeContextMenu_OnOpening(object sender, OpeningEventArgs e)
    {
        var builder = new ContextMenuBuilder(NodeContextMenu).Clear();

        // Example: for a folder this adds New folder and New runbook, then Rename, Delete, Show in
        // folder and Copy path if it is also a FileSystemInfoViewModel, then a separator and the
        // four repository items.
        switch (WorkingTree.ActiveDataItem)
        {
            case FileInfoViewModel file:
                builder.AddMenuItem("Open", file.Open);
                break;

            case DirectoryInfoViewModel folder:
                builder.AddMenuItem("New folder", folder.AddFolder);
                builder.AddMenuItem("New runbook", folder.AddRunbook);
                break;
        }

        if (WorkingTree.ActiveDataItem is FileSystemInfoViewModel item)
        {
            builder.AddMenuItem("Rename", item.Rename);
            builder.AddMenuItem("Delete", item.Delete);
            builder.AddMenuItem("Show in folder", item.ShowInFolder);
            builder.AddMenuItem("Copy path", item.CopyPathToClipboard);
        }

        // Without a view model the menu keeps only the node items, with no separator.
        if (ViewModel is null)
        {
            return;
        }

        builder.AddSeparator();
        builder.AddMenuItem("New folder in repository", ViewModel.AddFolder);
        builder.AddMenuItem("New runbook in repository", ViewModel.AddRunbook);
        builder.AddMenuItem("Show repository in folder", ViewModel.ShowInFolder);
        builder.AddMenuItem("Copy repository path", ViewModel.CopyPathToClipboard);
    }
    
    private void WorkingTree_OnKeyUp(object sender, KeyEventArgs e)
    {
        // Delete key
        if (e.Key == Key.Delete)
        {
            // This is also false when there is no view model; skipping the delete while editing
            // means pressing Delete during a rename does not delete the item.
            if (ViewModel?.IsEditing == false)
            {
                ViewModel.ActiveItem?.Delete.Execute().Subscribe();
                e.Handled = true;
            }
        }
    }
    
    private void WorkingTree_OnNodeExitedEditMode(object sender, NodeEventArgs e)
    {
        if (ViewModel != null)
        {
            // Clearing IsEditing lets the next change to true pass the subscription set up on
            // activation and enter edit mode again.
            ViewModel.IsEditing = false;
        }

        // Apparently need to reset the active node...
        WorkingTree.ActiveNode = e.Node;
    }
}
