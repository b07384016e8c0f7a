/*
 * Builds the header comment placed at the top of a new runbook. RunbookType selects the syntax: a
 * PowerShell help block, a graphical runbook block or a dashed Python comment. Callers set the
 * properties and then read the text through ToString or the implicit string conversion, both of
 * which call GetComment. The date is read when the text is built.
 */
using System;
using System.Text;

using EnsureThat;

using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Helpers;

public sealed class RunbookCommentBuilder
{
    public AutomationRunbookType RunbookType { get; set; }

    public string Description { get; set; } = string.Empty;

    public string Author { get; set; } = string.Empty;

    public override string ToString() =>
        GetComment();

    /// <summary>
    /// Ensure rejects a null builder before GetComment runs, so converting a null builder to a
    /// string throws instead of yielding null.
    /// </summary>
    public static implicit operator string(RunbookCommentBuilder builder) =>
        Ensure.Any.IsNotNull(builder).GetComment();

    private string GetPowerShellComment()
    {
        var commentBuilder = new StringBuilder()
            .AppendLine("<#");
        commentBuilder.AppendLine("\t.DESCRIPTION");
        commentBuilder.AppendLine($"\t\t{Description.IfNullOrEmpty("TODO")}");
        commentBuilder.AppendLine();
        commentBuilder.AppendLine("\t.NOTES");
        commentBuilder.AppendLine($"\t\tAUTHOR: {Author.IfNullOrEmpty("TODO")}");
        // This is local time with the current culture's month abbreviation, read on every call, so
        // two conversions of one builder can differ.
        commentBuilder.AppendLine($"\t\tLASTEDIT: {DateTime.Now:MMM dd, yyyy}");
        commentBuilder.AppendLine("#>");
        commentBuilder.AppendLine();
        return commentBuilder.ToString();
    }

    private string GetPythonComment()
    {
        var commentBuilder = new StringBuilder();
        commentBuilder.AppendLine("# -----------------------------------------------------------");
        commentBuilder.AppendLine($"# Description: {Description.IfNullOrEmpty("TODO")}");
        commentBuilder.AppendLine("#");
        commentBuilder.AppendLine($"# Author: {Author.IfNullOrEmpty("TODO")}");
        commentBuilder.AppendLine($"# Date: {DateTime.Now:MMM dd, yyyy}");
        commentBuilder.AppendLine("# -----------------------------------------------------------");
        commentBuilder.AppendLine();
        return commentBuilder.ToString();
    }

    /// <summary>
    /// Any runbook type not listed, including values outside the enum, yields an empty string, so
    /// that runbook gets no header.
    /// </summary>
    private string GetComment() =>
            RunbookType switch {
                AutomationRunbookType.Graph or AutomationRunbookType.GraphPowerShell or AutomationRunbookType.GraphPowerShellWorkflow =>
                    GetGraphicalRunbookComment(),
                AutomationRunbookType.PowerShellWorkflow or AutomationRunbookType.PowerShell or AutomationRunbookType.Script or AutomationRunbookType.PowerShell72 =>
                    GetPowerShellComment(),
                AutomationRunbookType.Python3 or AutomationRunbookType.Python2 =>
                    GetPythonComment(),
                _ => string.Empty,
            };

    private string GetGraphicalRunbookComment()
    {
        var commentBuilder = new StringBuilder()
            .AppendLine("<#");
        // Unlike the PowerShell header, DESCRIPTION has no leading dot and there is no .NOTES
        // section, so author and date sit directly inside the block.
        commentBuilder.AppendLine("\tDESCRIPTION");
        commentBuilder.AppendLine($"\t\t{Description.IfNullOrEmpty("TODO")}");
        commentBuilder.AppendLine();
        commentBuilder.AppendLine($"\tAUTHOR: {Author.IfNullOrEmpty("TODO")}");
        commentBuilder.AppendLine($"\tLASTEDIT: {DateTime.Now:MMM dd, yyyy}");
        commentBuilder.AppendLine("#>");
        commentBuilder.AppendLine();
        return commentBuilder.ToString();
    }
}
