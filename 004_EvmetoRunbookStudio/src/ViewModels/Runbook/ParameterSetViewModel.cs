using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
/// Provides a readonly ViewModel for a <see cref="ParameterSet" />, that can be displayed in the Runbook Editor, or on the 'Start Runbook' dialogs
/// </summary>
public sealed class ParameterSetViewModel : ReactiveObject
{
    /// <summary>
    /// Parameter sets with this name apply to every invocation of the command, so they are shown as
    /// "Default" instead of the raw name.
    /// </summary>
    private const string DefaultParameterSet = "__AllParameterSets";

    /// <summary>
    /// One shared formatter serves every instance.
    /// </summary>
    static readonly ParameterSetSyntaxFormatter Formatter = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="ParameterSetViewModel" /> class.
    /// </summary>
    /// <param name="commandName">Name of the command.</param>
    /// <param name="parameterSet">The parameter set.</param>
    public ParameterSetViewModel(string commandName, ParameterSet parameterSet)
    {
        // Checked before the name and syntax are read, so a null set fails here rather than with a
        // null reference further down.
        Model = Ensure.Any.IsNotNull(parameterSet);
        DisplayName = parameterSet.Name == DefaultParameterSet ? "Default" : parameterSet.Name;
        Syntax = Formatter.Format(commandName, parameterSet.Syntax);
    }

    /// <summary>
    /// Gets the underlying <see cref="ParameterSet" />.
    /// </summary>
    /// <value>The model.</value>
    public ParameterSet Model { get; }

    /// <summary>
    /// Gets the display name.
    /// </summary>
    /// <value>The display name.</value>
    public string DisplayName { get; }

    /// <summary>
    /// Gets the syntax for this parameter set.
    /// </summary>
    /// <value>The syntax.</value>
    public string Syntax { get; }
}
