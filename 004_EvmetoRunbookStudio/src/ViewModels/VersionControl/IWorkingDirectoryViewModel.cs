/*
 * Tracks the active file system item and the edit state, and can select a path once it has loaded.
 */
#nullable enable


namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public interface IWorkingDirectoryViewModel
{
    FileSystemInfoViewModel? ActiveItem { get; set; }

    bool IsEditing { get; set; }

    void Edit(FileSystemInfoViewModel viewModel);

    void SelectWhenLoaded(string path);
}
