using System;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.VersionControl;

/// <summary>
/// Provides an interface for interacting with the git tags service.
/// </summary>
public interface IGitTagsService : IDisposable
{
	/// <summary>
	/// Connects the tags using a builder pattern.
	/// </summary>
	/// <param name="predicate">The predicate used to filter the resulting set.</param>
	IObservable<IChangeSet<GitTag, string>> Connect(Func<GitTag, bool> predicate = null);

	/// <summary>
	/// Creates an annotated tag on the HEAD commit.
	/// A new tag will be created, as will a new tag reference.
	/// </summary>
	/// <param name="tagName">The tag name.</param>
	/// <param name="message">The annotated tag message.</param>
	GitTag CreateAnnotatedTag(string tagName, string message);

	/// <summary>
	/// Creates an annotated tag on the specified commit. A new tag will be created, as will a new tag reference.
	/// </summary>
	/// <param name="objectish">The target commit object, which will be peeled down to a commit until it resolves to a commit.</param>
	/// <param name="tagName">The tag name.</param>
	/// <param name="message">The annotated tag message.</param>
	GitTag CreateAnnotatedTag(string objectish, string tagName, string message);

	/// <summary>
	/// Creates a lightweight tag on the specified commit. A new tag will be created, but a new tag reference will not.
	/// </summary>
	/// <param name="objectish">The target commit object, which will be peeled down to a commit until it resolves to a commit.</param>
	/// <param name="tagName">The tag name.</param>
	GitTag CreateTag(string tagName, string objectish);

	/// <summary>
	/// Deletes the specified tag
	/// </summary>
	/// <param name="tag">The tag to delete.</param>
	void Delete(GitTag tag);

	/// <summary>
	/// Removes the specified tag from all remotes.
	/// </summary>
	/// <param name="tag">The tag.</param>
	Task DeleteFromAllRemotesAsync(GitTag tag);

	/// <summary>
	/// Removes the specified tag from the remote. If a <paramref name="tag" /> argument is specified, the passed-in
	/// <see cref="Tag" />'s target is otherwise excluded from the removal.
	/// </summary>
	/// <param name="remote">The remote.</param>
	/// <param name="tag">The tag.</param>
	Task DeleteFromRemoteAsync(GitRemote remote, GitTag tag);

	/// <summary>
	/// Gets the tag with the specified name, or None if there is no such tag.
	/// </summary>
	/// <param name="tagName">The name of the tag to retrieve.</param>
	/// <returns>The tag, or None if there is no such tag.</returns>
	Optional<GitTag> Lookup(string tagName);

	/// <summary>
	/// Pushes the specified tag to the remote. This will only push a tag, never a branch.
	/// </summary>
	/// <param name="remote">The remote.</param>
	/// <param name="tag">The tag to push.</param>
	Task PushToRemoteAsync(GitRemote remote, GitTag tag);
}
