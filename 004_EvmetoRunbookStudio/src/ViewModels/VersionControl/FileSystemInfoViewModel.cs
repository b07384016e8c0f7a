/*
 * Shared base for file and folder nodes in the working-directory tree, holding the wrapped
 * GitFileSystemInfo, the owning working-directory view model and the file service. It builds the
 * commands each node offers, with Delete and renaming dispatched to the abstract OnDelete and
 * OnRenamed that subclasses implement. The path properties read straight through to the wrapped
 * info, so they keep the old name until a new info replaces it.
 */
using System.Linq.Expressions;
using System.Reactive.Linq;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public abstract class FileSystemInfoViewModel : TreeNodeViewModel
{
    public abstract void Copy(string destination);

    public abstract void Move(string destination);

    protected abstract void OnDelete();

    protected abstract void OnRenamed();

    protected FileSystemInfoViewModel(
        Node<GitFileSystemInfo, string> node,
        IWorkingDirectoryViewModel parent,
        IFileService fileService,
        IMessageService messageService)
        : base(node.Item.Name, messageService)
    {
        Parent = Ensure.Any.IsNotNull(parent, nameof(parent));
        FileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
        FileSystemInfo = Ensure.Any.IsNotNull(node, nameof(node)).Item;
        CopyPathToClipboard = ReactiveCommand.Create(() => fileService.CopyTextToClipboard(FullPath));
        Delete = ReactiveCommand.Create(OnDelete);
        // Rename only hands this node to the parent for editing; the change itself arrives later
        // through the Name subscription below.
        Rename = ReactiveCommand.Create(() => parent.Edit(this));
        ShowInFolder = ReactiveCommand.Create(OnOpenFolderLocation);

        this.WhenAnyValue(x => x.Name)
            .Skip(1)
            .Subscribe(_ =>
            {
                OnRenamed();
            });
    }

    public string DirectoryName => FileSystemInfo.DirectoryName;

    /// <summary>
    /// FileName is the name on disk, while Name is the editable label and can differ from it during
    /// a rename.
    /// </summary>
    public string FileName => FileSystemInfo.Name;

    public GitFileSystemInfo FileSystemInfo { get; }

    public bool IsDraggable { get; protected set; }

    public bool IsDropTarget { get; protected set; }

    public IWorkingDirectoryViewModel Parent { get; }

    public ReactiveCommand<Unit, Unit> Rename { get; }

    protected IFileService FileService { get; }

    public ReactiveCommand<Unit, Unit> CopyPathToClipboard { get; }

    public ReactiveCommand<Unit, Unit> Delete { get; }

    public string FullPath => FileSystemInfo.FullPath;

    public bool IsDirectory { get; protected set; }

    public ReactiveCommand<Unit, Unit> ShowInFolder { get; }

    public override string ToString() => Name;

    private void OnOpenFolderLocation()
    {
        try
        {
            FileService.OpenFolderLocation(DirectoryName);
        }
        catch (RunbookStudioException ex)
        {
            ShowError(ex);
        }
    }
}
