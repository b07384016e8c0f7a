using System.Collections.Generic;
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl
{
	/// <summary>
	/// Provides an interface for interacting with Git services.
	/// </summary>
	public interface IGitHubClient : IGitHostClient
	{
		/// <summary>
		/// Loads the merged set of organizations and teams for the authenticated user.
		/// </summary>
		Task<List<GitHubOrganization>> GetOrganizationsForUser();

		/// <summary>
		/// Loads the set of repositories accessible to the specified organization.
		/// </summary>
		/// <param name="organization">The organization name.</param>
		Task<List<GitRemoteRepository>> GetRepositoriesForOrginization(string organization);

		/// <summary>
		/// Loads the set of repositories accessible to the authenticated user.
		/// </summary>
		Task<List<GitRemoteRepository>> GetRepositoriesForUser();
	}
}
