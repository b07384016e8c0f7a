/*
 * Builds a context menu whose Insert items paste PowerShell snippets at the focused control. The
 * constructor creates one insert command that every Insert item shares. BuildContextMenu finds the
 * activity that the element belongs to. It then adds submenus for ancestor activity outputs and
 * runbook parameters, adds the error message item for error handlers, and finishes with the
 * standard Cut, Copy and Paste items. Dispose releases the shared command, so menus built from
 * this instance depend on it staying undisposed.
 */
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;
using System.Reactive;
using System.Windows.Input;
using EnsureThat;

namespace Evmeto.RunbookStudio.Helpers;

public sealed class PowerShellMenuBuilder : IDisposable
{
    private readonly ReactiveCommand<string, Unit> _insertCommand;
    private readonly RunbookElement _runbookElement;

    public PowerShellMenuBuilder(RunbookElement element, IFileService fileService)
    {
        _runbookElement = Ensure.Any.IsNotNull(element);
        Ensure.Any.IsNotNull(fileService);

        // The steps must run in order: save the current clipboard text, put the snippet on the
        // clipboard, paste it, then restore the saved text. The user's clipboard is left as it
        // was, and the snippet goes in through the ordinary paste path.
        _insertCommand = ReactiveCommand.Create<string>(x =>
        {
            var originalClipboardContents = fileService.GetClipboardText();

            fileService.CopyTextToClipboard(x);
            // With a null target, the routed Paste command goes to the element that has keyboard
            // focus.
            ApplicationCommands.Paste.Execute(null, null);

            fileService.CopyTextToClipboard(originalClipboardContents);
        });
    }

    public void Dispose()
    {
        _insertCommand.Dispose();
    }

    public XamContextMenu BuildContextMenu(XamContextMenu? contextMenu = null)
    {
        var builder = new ContextMenuBuilder(contextMenu);

        var parentActivity = GetParentActivity();
        // When no activity can be resolved, for example a link without a parent activity, the menu
        // has only the edit items.
        if (parentActivity == null)
        {
            AddEditMenuItems(builder);
            return builder.ContextMenu;
        }

        var runbook = parentActivity.Runbook;

        var insertMenu = builder.AddMenuItem(@"Insert");
        AddInsertSmartOutputMenu(insertMenu, parentActivity);
        AddInsertRunbookParameterMenu(insertMenu, runbook);
        // The $Error snippet is offered only when the runbook reports this activity as an error
        // handler.
        if (runbook.IsErrorHandler(parentActivity))
        {
            builder.AddMenuItem(@"Error Message").WithCommand(_insertCommand).WithCommandParameter(@"$Error.Exception.Message");
        }

        builder.AddSeparator();
        AddEditMenuItems(builder);

        return builder.ContextMenu;
    }

    private static void AddEditMenuItems(ContextMenuBuilder menuBuilder)
    {
        menuBuilder.AddMenuItem(@"Cut")
            .WithCommand(ApplicationCommands.Cut)
            .WithIcon("/Images/Cut_Light_32x32.png")
            .WithInputGesture("Ctrl+X");

        menuBuilder.AddMenuItem(@"Copy")
            .WithCommand(ApplicationCommands.Copy)
            .WithIcon("/Images/Copy_Light_32x32.png")
            .WithInputGesture("Ctrl+C");

        menuBuilder.AddMenuItem(@"Paste")
            .WithCommand(ApplicationCommands.Paste)
            .WithIcon("/Images/Paste_Light_32x32.png")
            .WithInputGesture("Ctrl+V");
    }

    private void AddInsertRunbookParameterMenu(IMenuItemBuilder menuBuilder, IGraphicalRunbook runbook)
    {
        var submenu = menuBuilder.AddMenuItem(@"Insert Parameter");
        // A runbook with no parameters gets a single disabled (None) entry.
        if (!runbook.Parameters.Any())
        {
            submenu.AddMenuItem(@"(None)").Enabled(false);
            return;
        }

        // Parameters are listed by name, and each inserts $ followed by the name formatted by
        // FormatPropertyPath.
        foreach (var parameter in runbook.Parameters.OrderBy(x => x.Name))
        {
            var propertyExpression = parameter.Name.FormatPropertyPath();

            submenu
                .AddMenuItem(parameter.Name)
                .WithCommand(_insertCommand)
                .WithCommandParameter($"${propertyExpression}");
        }
    }

    private void AddInsertSmartOutputMenu(IMenuItemBuilder menuBuilder, Activity activity)
    {
        var submenu = menuBuilder.AddMenuItem(@"Activity Output");

        // When linking from a link, include the source activity in the list. When linking from the activity, exclude it.
        var candidates = (_runbookElement is ActivityLink ? activity.FindAncestors().StartWith(activity) : activity.FindAncestors()).ToList();
        // When there are no candidates, the submenu shows a disabled (None) entry.
        if (!candidates.Any())
        {
            submenu.AddMenuItem(@"(None)").Enabled(false);
            return;
        }

        foreach (var ancestor in candidates.OrderBy(x => x.Name))
        {
            var activitySubmenu = submenu.AddMenuItem(ancestor.Name);

            // For example, the name Bob's Step becomes 'Bob''s Step', the indexer key used in
            // every snippet for this ancestor.
            var commandParameter = FormatSingleQuoteString(ancestor.Name);

            // Per-output items appear only when a pipeline leads from the ancestor to this
            // activity and the ancestor is a SmartActivity with outputs. Otherwise the ancestor's
            // own item inserts the whole output object.
            if (ancestor.Runbook.HasPiplelineFrom(ancestor, activity))
            {
                // Command data can be in any of the smart activity properties
                if (ancestor is SmartActivity smartActivity && smartActivity.Design.Outputs.Any())
                {
                    foreach (var output in smartActivity.Design.Outputs.OrderBy(x => x.DisplayName))
                    {
                        var displayName = output.DisplayName.FormatPropertyPath();

                        activitySubmenu
                            .AddMenuItem(output.DisplayName)
                            .WithCommand(_insertCommand)
                            .WithCommandParameter($"$ActivityOutput[{commandParameter}].{displayName}");
                    }

                    // Skips making the ancestor item itself a command, because its output items
                    // already cover it.
                    continue;
                }
            }

            activitySubmenu
                .WithCommand(_insertCommand)
                .WithCommandParameter($"$ActivityOutput[{commandParameter}]");
        }
    }

    private static string FormatSingleQuoteString(string value)
    {
        var escapedValue = value.Replace("'", "''");

        return $"'{escapedValue}'";
    }

    /// <summary>
    /// An activity is its own parent. A link resolves its ParentActivity through the runbook. Any
    /// other element, or a link without a parent, gives null.
    /// </summary>
    private Activity? GetParentActivity()
    {
        switch (_runbookElement)
        {
            case Activity activity:
                return activity;
            case ActivityLink link:
                if (link.ParentActivity != null)
                {
                    return link.Runbook.GetActivity(link.ParentActivity);
                }

                return null;
            default:
                return null;
        }
    }
}
