/*
 * Presents one connection field for editing and offers a browse command. The constructor derives
 * the pick list from the field's type: enum names for an enum, True/False for bool, and otherwise
 * the definition's listed values. It then normalizes the incoming value to a listed entry that
 * matches ignoring case. Browse is enabled only while BrowserType is not None, and it copies a
 * chosen file or folder path into Value.
 */
using EnsureThat;

using FluentValidation.Results;

using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using Evmeto.RunbookStudio.Shared.Extensions;

using System.Reactive;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;
public class SmartConnectionFieldViewModel : SmartConnectionFieldViewModelBase
{
    private readonly SmartConnectionFieldDefinition _connectionField;
    private readonly IDialogService _dialogService;
    private readonly List<string> _values;

    public SmartConnectionFieldViewModel(SmartConnectionFieldDefinition connectionField, string value, IDialogService dialogService)
        : base(connectionField)
    {
        _dialogService = Ensure.Any.IsNotNull(dialogService);
        _connectionField = EnsureArg.IsNotNull(connectionField, nameof(connectionField));
        _values = ListValues(connectionField);
        // With values [True, False], an incoming "true" becomes "True"; an unlisted value is kept
        // as given, and null or empty becomes empty.
        Value = string.IsNullOrEmpty(value) ? string.Empty : _values.FirstOrDefault(x => x.Equals(value, StringComparison.OrdinalIgnoreCase)) ?? value;

        // Set up the browse button
        Browse = ReactiveCommand.Create(() =>
        {
            string? result = ShowBrowser();
            // A cancelled dialog returns null and leaves Value unchanged.
            if (result != null)
            {
                Value = result;
            }
        },
        this.WhenAnyValue(x => x.BrowserType).Select(x => x != BrowserType.None));
    }

    public ReactiveCommand<Unit, Unit> Browse
    {
        get;
    }

    public override bool HasValue => !string.IsNullOrEmpty(Value);

    public IEnumerable<string> Values => _values;

    private static List<string> ListValues(SmartConnectionFieldDefinition connectionField)
    {
        // Check if there's a type, and if it's an enum, then that's useful
        Type? type = Type.GetType(connectionField.TypeName, false);
        // Passing false makes Type.GetType return null instead of throwing for unknown names, so
        // such fields fall through to the listed values.
        if (type is { IsEnum: true })
        {
            return [.. Enum.GetNames(type)];
        }
        else if (type == typeof(bool))
        {
            return ["True", "False"];
        }

        return connectionField.Values;
    }

    private string? ShowBrowser()
    {
        // Any browser type other than file or folder yields null.
        return _connectionField.BrowserType switch
        {
            BrowserType.File => ShowFileBrowser(),
            BrowserType.Folder => ShowFolderBrowser(),
            _ => null
        };
    }

    private string? ShowFileBrowser()
    {
        IEnumerable<string> results = _dialogService.ShowOpenFileDialog(filter: _connectionField.FileFilter);
        // Only the first selected file is used; if none is selected, null is returned.
        return results.FirstOrDefault();
    }

    private string? ShowFolderBrowser()
    {
        return _dialogService.ShowOpenFolderDialog(Value);
    }
}
