/*
 * Builds VersionControlException instances with fixed, user-facing messages for the failure cases
 * of the version-control layer. Text taken from other exceptions goes through CleanMessage, which
 * applies the shared EnsureSentenceStartsWithUpper extension. Only OpenRepositoryException and
 * RetrieveStatusException keep the original exception as InnerException, while the two-argument
 * NewVersionControlException keeps only its message text. Most methods return the exception for
 * the caller to throw, but NullProfileException and TrackingBranchAlreadyExistsException throw it
 * themselves.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Helpers;
using LibGit2Sharp;

namespace Evmeto.RunbookStudio.VersionControl;

public static class TeamExceptionFactory
{
    public static VersionControlException AuthenticationNotFoundException(Uri uri)
    {
        Ensure.Any.IsNotNull(uri, nameof(uri));
        // Only the host appears in the message, so the path, port and scheme of the URI are left
        // out.
        return new VersionControlException($"Could not find a profile that is authorized to connect to {uri.Host}.");
    }

    public static VersionControlException AuthenticationNotFoundException(string name)
    {
        return new VersionControlException($"Could not find a profile that is authorized to connect to {name}.");
    }

    public static Exception BlobNotFoundException(string id)
    {
        // The id is shortened by GetShortCommitId before it is shown.
        return new VersionControlException("Could not find BLOB in repository with the id " + id.GetShortCommitId());
    }

    public static VersionControlException BranchNotFoundException(string branchName)
    {
        return new VersionControlException($"The branch '{branchName}' does not exist in the repository");
    }

    public static VersionControlException BranchNotFoundException(GitBranch branch)
    {
        Ensure.Any.IsNotNull(branch, nameof(branch));
        return BranchNotFoundException(branch.FriendlyName);
    }

    public static VersionControlException CommitNotFoundException(string commitId)
    {
        Ensure.String.IsNotNullOrEmpty(commitId, nameof(commitId));
        // Shows the first seven characters, e.g. 'a1b2c3d4e5' becomes 'a1b2c3d'; an id of one to
        // six characters makes Substring throw ArgumentOutOfRangeException instead.
        return new VersionControlException($"The commit {commitId.Substring(0, 7)} was not found.");
    }

    public static Exception ConflictNotFoundException(string path)
    {
        return new VersionControlException($"There is no conflict information for '{path}'");
    }

    public static VersionControlException FileNotFoundInCommit(string commitId, string fileName)
    {
        return new VersionControlException($@"Commit {commitId} does not include changes to {fileName}.");
    }

    public static VersionControlException InvalidRepositoryException()
    {
        return new VersionControlException("No repository is currently open.");
    }

    public static VersionControlException NewVersionControlException(string message)
    {
        return new VersionControlException(CleanMessage(message));
    }

    public static Exception NewVersionControlException(string message, Exception inner)
    {
        Ensure.Any.IsNotNull(inner, nameof(inner));
        // Joins the two texts with a period and a space, e.g. message 'Push failed' and inner
        // message 'x' give 'Push failed. x' after CleanMessage; the inner exception itself is not
        // attached.
        return new VersionControlException($"{message}. {CleanMessage(inner.Message)}");
    }

    public static Exception NullProfileException()
    {
        // Throws at the call instead of returning, so control never comes back to a throw
        // statement in the caller.
        throw new VersionControlException("You must select a team profile before commiting changes");
    }

    public static VersionControlException OpenRepositoryException(Exception innerException)
    {
        Ensure.Any.IsNotNull(innerException, nameof(innerException));
        return new VersionControlException("Failed to open Git repository. " + CleanMessage(innerException.Message), innerException);
    }

    public static VersionControlException PersonalAccessTokenException()
    {
        return new VersionControlException("The active profile does not have a personal access token.");
    }

    public static VersionControlException ProviderNotAuthenticatedException(GitProvider provider)
    {
        // The provider is shown by its GetDescription text rather than its enum name.
        return new VersionControlException($@"The git provider '{provider.GetDescription()}' has not been authenticated.");
    }

    public static VersionControlException ProviderNotSupportedException(string name)
    {
        return new VersionControlException($@"The git provider '{name}' is not supported.");
    }

    public static VersionControlException RemoteNotFoundException(GitRemote remote)
    {
        Ensure.Any.IsNotNull(remote, nameof(remote));
        return RemoteNotFoundException(remote.Name);
    }

    public static VersionControlException RemoteNotFoundException(string name)
    {
        return new VersionControlException($"Could not find the remote '{name}'.");
    }

    public static Exception RetrieveStatusException(LibGit2SharpException innerException)
    {
        Ensure.Any.IsNotNull(innerException, nameof(innerException));
        // The LibGit2Sharp failure stays as InnerException, so its type and stack trace are still
        // available to handlers.
        return new VersionControlException("Failed to refresh Git file status cache. " + CleanMessage(innerException.Message), innerException);
    }

    public static VersionControlException TrackedBranchNotFoundException(string branchName, string remoteName)
    {
        return new VersionControlException($"The branch {branchName} does not exist in {remoteName}");
    }

    public static Exception TrackingBranchAlreadyExistsException(Branch branch)
    {
        Ensure.Any.IsNotNull(branch, nameof(branch));
        // Also throws directly after Ensure rejects a null branch; the tracked branch is written
        // through its string conversion.
        throw new VersionControlException($"There is already a branch named '{branch.FriendlyName}' and it is tracking '{branch.TrackedBranch}'.");
    }

    private static string CleanMessage(string message)
    {
        return message.EnsureSentenceStartsWithUpper();
    }
}
