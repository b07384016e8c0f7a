/*
 * Presents a code activity's PowerShell script as an editable text document. The document starts
 * from the parent's ScriptBlock, and throttled text changes copy the whole current snapshot back
 * into ScriptBlock. The label and hint depend on whether the runbook is a PowerShell Workflow. A
 * menu builder created from the parent's model fills context menus on request. The builder and the
 * text subscription are disposed together.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EnsureThat;
using Infragistics.Controls.Menus;
using Infragistics.Documents;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public sealed class CodeActivityCodeViewModel : GroupViewModel
{
    private readonly PowerShellMenuBuilder _menuBuilder;
    private readonly CompositeDisposable _cleanUp;

    public CodeActivityCodeViewModel(
        ICodeActivityViewModel parent,
        IFileService fileService,
        IMessageService messageService) : base(messageService, "Code")
    {
        Ensure.Any.IsNotNull(parent);
        Ensure.Any.IsNotNull(fileService);

        _menuBuilder = new(parent.Model, fileService);

        Icon = Glyphs.CodeLarge;

        Code = new TextDocument();
        Code.InitializeText(parent.ScriptBlock);

        Label = parent.IsPowerShellWorkflow ? "PowerShell Workflow Code" : "PowerShell Code";
        Hint = parent.IsPowerShellWorkflow ? CommonStrings.PowerShellWorkflowCodeHint : CommonStrings.PowerShellCodeHint;

        // FromEventPattern attaches the handler on subscription and detaches it when codeChanged
        // is disposed. After Dispose, edits to the document no longer reach the parent.
        IDisposable codeChanged = Observable.FromEventPattern<TextChangedEventArgs>(
            action => Code.TextChanged += action,
            action => Code.TextChanged -= action)
            .ThrottleUserInput()
            .Subscribe(_ => parent.ScriptBlock = Code.CurrentSnapshot.GetText());

        _cleanUp = new CompositeDisposable(_menuBuilder, codeChanged);
    }

    public TextDocument Code { get; set; }

    public string Hint { get; }
    public string Label { get; }

    public void UpdateContextMenu(XamContextMenu contextMenu)
    {
        _menuBuilder.BuildContextMenu(contextMenu);
    }

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }
}
