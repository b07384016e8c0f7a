namespace Evmeto.RunbookStudio;

/// <summary>
/// Strongly-typed abstraction of user options that govern the Runbook Visual Designer.
/// </summary>
public interface IRunbookUserOptions
{
    #region Visual Studio

    /// <summary>
    /// Gets or sets the color of the activity design surface
    /// </summary>
    public string ActivityStrokeColor { get; set; }

    /// <summary>
    /// Gets or sets the color of the links on the design surface
    /// </summary>
    public string LinkStrokeColor { get; set; }

    #endregion Visual Studio
}
