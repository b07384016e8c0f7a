using System.Collections.Generic;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Provides an interface for interacting with Git services.
    /// </summary>
    public interface IGitHostClient
    {
        /// <summary>
        /// Loads the authenticated user's profile.
        /// </summary>
        Task<GitHostProfile> Connect();

        /// <summary>
        /// Load a set of all repositories accessible to the authenticated user.
        /// </summary>
        Task<List<GitRemoteRepository>> GetAllRepositories();
    }
}
