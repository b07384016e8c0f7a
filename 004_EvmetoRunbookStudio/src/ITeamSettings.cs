namespace Evmeto.RunbookStudio;

/// <summary>
/// Team settings - specify the active team profile and available teams.
/// These are handled differently to user options, as they are more representational
/// of per-machine settings compared to things like the system font.
/// </summary>
public interface ITeamSettings
{
    /// <summary>
    /// Gets or sets the user's active team profile
    /// </summary>
    public string? ActiveTeamProfile { get; set; }

    /// <summary>
    /// Gets or sets the user's active repository
    /// </summary>
    public string? ActiveTeamRepository { get; set; }
}
