/*
 * Represents one file in the version-control working-directory tree, with copy, move, delete and
 * rename behaviour and an Open command for runbook-type files. Copy and Move share one guard:
 * copying onto the file itself does nothing, and an existing target is replaced only after the
 * user confirms. Renaming is reactive: the base class calls OnRenamed whenever Name changes, and
 * OnRenamed may set Name again, which runs it a second time. A RunbookStudioException is shown to
 * the user rather than thrown onward.
 */
using System.IO;
using System.Reactive.Linq;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class FileInfoViewModel : FileSystemInfoViewModel
{
    private readonly IDocumentManager _documentManager;

    public FileInfoViewModel(
        Node<GitFileSystemInfo, string> node,
        IWorkingDirectoryViewModel parent,
        IDocumentManager documentManager,
        IFileService fileService,
        IGitChangeService changeService,
        IMessageService messageService)
        : base(node, parent, fileService, messageService)
    {
        _documentManager = Ensure.Any.IsNotNull(documentManager, nameof(documentManager));
        Ensure.Any.IsNotNull(changeService, nameof(changeService));

        IsDropTarget = false;
        IsDraggable = true;

        // The extension is checked once, here, so Open's enabled state does not follow a later
        // rename.
        IObservable<bool> isExecutable = Observable.Return(IsRunbookFile());

        Open = ReactiveCommand.CreateFromTask(OnOpen, isExecutable);
        // Sends any exception that escapes OnOpen to ShowError instead of ReactiveUI's default
        // handler.
        Open.ThrownExceptions.Subscribe(ShowError);
    }

    public ReactiveCommand<Unit, Unit> Open { get; }

    public override void Copy(string destination)
    {
        if (!IsCopyOrMoveAllowed(destination))
        {
            return;
        }

        using (ShowBusyCursor())
        {
            // Overwrite is true because IsCopyOrMoveAllowed has already confirmed any replacement.
            FileService.CopyFile(FullPath, destination, true);
        }
    }

    public override void Move(string destination)
    {
        if (!IsCopyOrMoveAllowed(destination))
        {
            return;
        }

        using (ShowBusyCursor())
        {
            FileService.MoveFile(FullPath, destination, true);
        }
    }

    protected override void OnDelete()
    {
        try
        {
            MessageBoxResult result = ShowYesOrNo($"Are you sure you want to delete '{Name}'?");
            if (result == MessageBoxResult.Yes)
            {
                FileService.DeleteFile(FullPath);
            }
        }
        catch (RunbookStudioException ex)
        {
            ShowError(ex.Message);
        }
    }

    protected override void OnRenamed()
    {
        try
        {
            // Setting Name back below runs this method again, and this check ends that second
            // call.
            if (FileSystemInfo.Name.Equals(Name, StringComparison.Ordinal))
            {
                return;
            }

            if (!Name.IsValidFileName())
            {
                Name = FileSystemInfo.Name;
                return;
            }

            // A name typed without an extension gets the old one appended; for example, 'report'
            // on 'old.ps1' becomes 'report.ps1'. That assignment runs this method again, and the
            // second call performs the rename.
            if (Path.GetExtension(Name).IsNullOrEmpty())
            {
                Name += Path.GetExtension(FileSystemInfo.Name);
                return;
            }

            string destination = Path.Combine(DirectoryName, Name);
            // Registered before the rename, so the parent can select the new path once the tree
            // reloads.
            Parent.SelectWhenLoaded(destination);
            FileService.RenameFile(FullPath, Name);
        }
        catch (RunbookStudioException ex)
        {
            // Restoring the old name keeps the label in step with the file on disk.
            Name = FileSystemInfo.Name;
            ShowError(ex);
        }
    }

    private MessageBoxResult ConfirmOverwrite()
    {
        string message = $"The destination already has a file named '{FileName}'. Do you want to replace the file in the destination?'";
        return ShowYesOrNo(message);
    }

    private bool IsCopyOrMoveAllowed(string destination)
    {
        // The comparison ignores case, so a target that differs from this file's path only in
        // casing is treated as the same file.
        if (destination.Equals(FullPath, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return !FileService.FileExists(destination) || ConfirmOverwrite() == MessageBoxResult.Yes;
    }

    private bool IsRunbookFile()
    {
        string extension = Path.GetExtension(Name)?.ToUpperInvariant();
        return extension is ".GRAPHRUNBOOK" or ".RUNBOOK" or ".PS1" or ".PY";
    }

    private async Task OnOpen()
    {
        try
        {
            await _documentManager.OpenRunbookAsync(FullPath);
        }
        catch (RunbookStudioException ex)
        {
            ShowError(ex);
        }
    }
}
