/*
 * Edits one runbook parameter that holds a file or folder path. The constructor loads the parent
 * activity's stored smart value into Value. Every later change to Value is written back with
 * AssignSmartValue and then runs the parent's Refresh command. Browse opens a file or folder
 * dialog according to BrowserType, and a returned path goes into Value, which then passes through
 * the same write-back pipeline.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public sealed class BrowserSmartPropertyViewModel : SmartPropertyViewModelBase
{
    private readonly IDialogService _dialogService;

    public BrowserSmartPropertyViewModel(
        ISmartActivityViewModel parent,
        Parameter property,
        IDialogService dialogService)
        : base(property)
    {
        EnsureArg.IsNotNull(parent);
        _dialogService = Ensure.Any.IsNotNull(dialogService);

        Browse = ReactiveCommand.Create(OnBrowse);
        BrowserType = property.BrowserType;
        Filter = property.FileFilter;

        // A missing smart value falls back to an empty string, so the editor starts blank instead
        // of null.
        parent.TryGetSmartValue(property.Id, out string? value);
        Value = value ?? string.Empty;

        // Skip(1) drops the first emission, which is the value just loaded, so construction
        // neither writes it back nor triggers a refresh. A null Value is stored as an empty
        // string.
        this.WhenAnyValue(x => x.Value)
            .Skip(1) // Ignore the default value
            .Do(x => parent.AssignSmartValue(Id, x?.ToString() ?? string.Empty))
            .Select(_ => Unit.Default)
            .InvokeCommand(parent.Refresh);
    }

    public ReactiveCommand<Unit, Unit> Browse { get; }

    public BrowserType BrowserType { get; }
    public string Filter { get; }

    private void OnBrowse()
    {
        // Any other BrowserType falls through the switch, so Browse does nothing.
        switch (BrowserType)
        {
            case BrowserType.File:
                ShowFileBrowser();
                break;

            case BrowserType.Folder:
                ShowFolderBrowser();
                break;
        }
    }

    private void ShowFileBrowser()
    {
        // The current Value is passed as the starting location, and only the first returned path
        // is used. With no result, FirstOrDefault yields null and Value stays as it was.
        string? file = _dialogService
            .ShowOpenFileDialog(null, multiSelect: false, Filter, Value?.ToString())
            .FirstOrDefault();

        if (file.IsNotNullOrEmpty())
        {
            Value = file;
        }
    }

    private void ShowFolderBrowser()
    {
        string? result = _dialogService.ShowOpenFolderDialog(Value?.ToString());
        if (result.IsNotNullOrEmpty())
        {
            Value = result;
        }
    }
}
