/*
 * Converts between LibGit2Sharp objects and the application's own Git model types in both
 * directions, and builds credential callbacks from a host profile. Most converters check their
 * argument with EnsureThat and then copy fields into a new model object, while enum conversions
 * use switch expressions that throw on any value they do not list. Nested objects are converted by
 * other methods here: a tag uses the annotation converter, which uses the signature converter, and
 * merge and cherry-pick results use the commit and status converters. Branch, tag, stash and
 * remote conversions also take the owning GitRepository, which is handed to the new model object.
 * No state is kept between calls.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Team;
using LibGit2Sharp;
using LibGit2Sharp.Handlers;
using Evmeto.RunbookStudio.Shared.Extensions;
using Conflict = Evmeto.RunbookStudio.Models.Team.GitConflict;
using GitObject = LibGit2Sharp.GitObject;
using Signature = LibGit2Sharp.Signature;
using IndexEntry = Evmeto.RunbookStudio.Models.Team.GitIndexEntry;

namespace Evmeto.RunbookStudio.VersionControl.Core;

public static class LibGit2SharpExtensions
{
    /// <summary>
    ///     Creates a <see cref="CredentialsHandler" />
    /// </summary>
    /// <param name="profile">Git host profile</param>
    /// <returns><see cref="CredentialsHandler" /></returns>
    public static CredentialsHandler CreateCredentialsHandler(this GitHostProfile profile)
    {
        // A null profile throws before any callback is built, so the returned callback never has
        // to check it.
        Ensure.Any.IsNotNull(profile, nameof(profile));

        // A personal access token wins over a password when both are set. The token is sent as
        // both username and password, and the callback ignores the URL, the username from the URL
        // and the requested credential types.
        if (profile.PersonalAccessToken.IsNotNullOrEmpty())
        {
            return (url, usernameFromUrl, types) => new UsernamePasswordCredentials
                {
                    Username = profile.PersonalAccessToken,
                    Password = profile.PersonalAccessToken
                };
        }

        // This is reached only when no token is set. The password is paired with the profile's
        // UserName.
        if (profile.Password.IsNotNullOrEmpty())
        {
            return (url, usernameFromUrl, types) => new UsernamePasswordCredentials
                {
                    Username = profile.UserName,
                    Password = profile.Password
                };
        }

        // With neither a token nor a password, the callback falls back to DefaultCredentials.
        return (url, usernameFromUrl, types) => new DefaultCredentials();
    }

    /// <summary>
    /// Maps each of the three LibGit2Sharp reset modes to the unqualified ResetMode of the same
    /// name. Any other value throws ArgumentOutOfRangeException. ToGit is the reverse mapping.
    /// </summary>
    public static ResetMode FromGit(this LibGit2Sharp.ResetMode source) => source switch
    {
        LibGit2Sharp.ResetMode.Hard => ResetMode.Hard,
        LibGit2Sharp.ResetMode.Mixed => ResetMode.Mixed,
        LibGit2Sharp.ResetMode.Soft => ResetMode.Soft,
        _ => throw new ArgumentOutOfRangeException($"The value {source} is out of range.")
    };

    /// <summary>
    /// FileStatus is a flags value, but the model holds one status, so the first matching check in
    /// this order wins: Nonexistent, then index states, then working-tree states, then Unreadable,
    /// Ignored and Conflicted. For example, a file staged as new and then edited has NewInIndex |
    /// ModifiedInWorkdir and maps to NewInIndex. Reordering the checks changes results for combined
    /// flags.
    /// </summary>
    public static GitFileStatus FromGit(this FileStatus status)
    {
        // Unaltered carries no bit that a mask test could find, so it is matched by equality
        // first.
        if (status == FileStatus.Unaltered) return GitFileStatus.Unaltered;
        if ((status & FileStatus.Nonexistent) != 0) return GitFileStatus.Nonexistent;
        if ((status & FileStatus.NewInIndex) != 0) return GitFileStatus.NewInIndex;
        if ((status & FileStatus.ModifiedInIndex) != 0) return GitFileStatus.ModifiedInIndex;
        if ((status & FileStatus.DeletedFromIndex) != 0) return GitFileStatus.DeletedFromIndex;
        if ((status & FileStatus.RenamedInIndex) != 0) return GitFileStatus.RenamedInIndex;
        if ((status & FileStatus.TypeChangeInIndex) != 0) return GitFileStatus.TypeChangeInIndex;
        if ((status & FileStatus.NewInWorkdir) != 0) return GitFileStatus.NewInWorkdir;
        if ((status & FileStatus.ModifiedInWorkdir) != 0) return GitFileStatus.ModifiedInWorkdir;
        if ((status & FileStatus.DeletedFromWorkdir) != 0) return GitFileStatus.DeletedFromWorkdir;
        if ((status & FileStatus.TypeChangeInWorkdir) != 0) return GitFileStatus.TypeChangeInWorkdir;
        if ((status & FileStatus.RenamedInWorkdir) != 0) return GitFileStatus.RenamedInWorkdir;
        if ((status & FileStatus.Unreadable) != 0) return GitFileStatus.Unreadable;
        if ((status & FileStatus.Ignored) != 0) return GitFileStatus.Ignored;
        if ((status & FileStatus.Conflicted) != 0) return GitFileStatus.Conflicted;
        // A combination with none of the listed bits set also reports Unaltered.
        return GitFileStatus.Unaltered;
    }


    /// <summary>
    /// The status is mapped the same way whether or not a commit exists. An unknown MergeStatus
    /// throws from the status converter.
    /// </summary>
    public static MergeResult FromLibGit(this LibGit2Sharp.MergeResult source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        var commit = source.Commit?.FromLibGit();
        // A merge result without a commit, such as an up-to-date or conflicted merge, maps to a
        // MergeResult with a null commit so that its status is kept.
        if (commit == null) return new MergeResult(null, source.Status.FromLibGit());

        var status = source.Status.FromLibGit();

        return new MergeResult(commit, status);
    }


    public static GitCommit FromLibGit(this LibGit2Sharp.Commit source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        // Only the first parent is kept, so a merge commit's other parents are dropped and a root
        // commit gets a null ParentId.
        return new GitCommit
        {
            Id = source.Sha,
            ParentId = source.Parents.FirstOrDefault()?.Sha,
            CommittedOn = source.Committer.When,
            CommitterEmail = source.Committer.Email,
            CommittedBy = source.Committer.Name,
            ShortMessage = source.MessageShort,
            Message = source.Message
        };
    }

    public static GitBranch FromLibGit(this LibGit2Sharp.Branch source, GitRepository repository)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        // A branch whose canonical name is the literal "(no branch)" is treated as a detached
        // HEAD. Both of its names become "HEAD" and IsDetached is set, while the tip SHA still
        // comes from the source.
        if (source.CanonicalName.Equals("(no branch)", StringComparison.Ordinal))
        {
            return new GitBranch(repository, "HEAD", "HEAD", source.Tip.Sha) {IsHead = source.IsCurrentRepositoryHead, IsDetached = true};
        }

        var branch = new GitBranch(repository, source.CanonicalName, source.FriendlyName, source.Tip.Sha)
        {
            IsRemote = source.IsRemote,
            IsHead = source.IsCurrentRepositoryHead,
            IsTracking = source.IsTracking,
            RemoteName = source.RemoteName
        };

        // Remote branches return here, so their tracking fields keep their defaults.
        if (branch.IsRemote) return branch;

        // A local branch with no tracked branch gets empty strings for both tracked names, not
        // null. AheadBy and BehindBy stay null when there are no tracking details.
        branch.TrackedBranchFriendlyName = source.TrackedBranch?.FriendlyName ?? string.Empty;
        branch.TrackedBranchCanonicalName = source.TrackedBranch?.CanonicalName ?? string.Empty;
        branch.AheadBy = source.TrackingDetails?.AheadBy;
        branch.BehindBy = source.TrackingDetails?.BehindBy;
        branch.UpstreamBranchCanonicalName = source.UpstreamBranchCanonicalName;

        return branch;
    }

    public static GitTag FromLibGit(this LibGit2Sharp.Tag source, GitRepository repository)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        // Only annotated tags carry an annotation, and lightweight tags get null.
        var annotation = source.IsAnnotated ? source.Annotation.FromLibGit() : null;
        return new GitTag(repository, source.CanonicalName, source.FriendlyName, source.Target.Sha, annotation);
    }

    public static GitTagAnnotation FromLibGit(this LibGit2Sharp.TagAnnotation source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        return new GitTagAnnotation(source.Tagger.FromLibGit(), source.Message);
    }

    public static GitChangeEntry FromLibGit(this LibGit2Sharp.TreeEntryChanges source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        // Name and Path are both the change's current path. For a rename, OldPath and OldId
        // describe the earlier side. The ids are object ids turned into strings.
        return new GitChangeEntry
        {
            Name = source.Path,
            Exists = source.Exists,
            Id = source.Oid.ToString(),
            OldId = source.OldOid.ToString(),
            OldPath = source.OldPath,
            Path = source.Path,
            Status = source.Status.FromLibGit()
        };
    }

    /// <summary>
    /// Unlike the other enum mappings here, an unlisted value throws VersionControlException rather
    /// than ArgumentOutOfRangeException.
    /// </summary>
    public static GitChangeKind FromLibGit(this LibGit2Sharp.ChangeKind source) => source switch
    {
        LibGit2Sharp.ChangeKind.Added => GitChangeKind.Added,
        LibGit2Sharp.ChangeKind.Conflicted => GitChangeKind.Conflicted,
        LibGit2Sharp.ChangeKind.Copied => GitChangeKind.Copied,
        LibGit2Sharp.ChangeKind.Deleted => GitChangeKind.Deleted,
        LibGit2Sharp.ChangeKind.Ignored => GitChangeKind.Ignored,
        LibGit2Sharp.ChangeKind.Modified => GitChangeKind.Modified,
        LibGit2Sharp.ChangeKind.Renamed => GitChangeKind.Renamed,
        LibGit2Sharp.ChangeKind.TypeChanged => GitChangeKind.TypeChanged,
        LibGit2Sharp.ChangeKind.Unmodified => GitChangeKind.Unmodified,
        LibGit2Sharp.ChangeKind.Unreadable => GitChangeKind.Unreadable,
        LibGit2Sharp.ChangeKind.Untracked => GitChangeKind.Untracked,
        _ => throw new VersionControlException($"The value {source} is not a recognised type of change.")
    };


    public static FileStatusEntry FromLibGit(this LibGit2Sharp.StatusEntry source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        // The flags state is reduced to one status by the ordered checks in FromGit.
        var status = source.State.FromGit();
        return new FileStatusEntry(source.FilePath, status);
    }

    public static GitSignature FromLibGit(this Signature source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        return new GitSignature(source.Name, source.Email, source.When);
    }

    public static Conflict FromLibGit(this LibGit2Sharp.Conflict source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        // A conflict may lack some of its three sides, which are then passed as null. For example,
        // a file added on both sides has no ancestor. Only a conflict with no sides maps to null.
        var ancestor = source.Ancestor?.FromLibGit();

        var ours = source.Ours?.FromLibGit();

        var theirs = source.Theirs?.FromLibGit();
        if (ancestor == null && ours == null && theirs == null) return null;

        return new Conflict(ancestor, ours, theirs);
    }

    public static GitStash FromLibGit(this LibGit2Sharp.Stash source, GitRepository repository)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        // Trailing whitespace, such as a final newline, is trimmed from the stash message.
        return new GitStash(repository, source.CanonicalName, source.Message.TrimEnd());
    }

    public static IndexEntry FromLibGit(this LibGit2Sharp.IndexEntry source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        // Only the object id and the path are carried over.
        return new IndexEntry(source.Id.Sha, source.Path);
    }

    public static LibGit2Sharp.ResetMode ToGit(this ResetMode source) => source switch
    {
        ResetMode.Hard => LibGit2Sharp.ResetMode.Hard,
        ResetMode.Mixed => LibGit2Sharp.ResetMode.Mixed,
        ResetMode.Soft => LibGit2Sharp.ResetMode.Soft,
        _ => throw new ArgumentOutOfRangeException($"The value {source} is out of range.")
    };

    /// <summary>
    /// The signature is stamped with DateTimeOffset.Now at the moment of the call, so each call
    /// gives a new timestamp.
    /// </summary>
    public static Signature ToGitSignature(this GitProfile profile)
    {
        Ensure.Any.IsNotNull(profile, nameof(profile));

        return new Signature(profile.Name, profile.Email, DateTimeOffset.Now);
    }

    public static Signature ToLibGit(this GitSignature signature)
    {
        Ensure.Any.IsNotNull(signature, nameof(signature));

        // Unlike ToGitSignature, this keeps the time already stored in the model signature.
        return new Signature(signature.Name, signature.Email, signature.When);
    }

    /// <summary>
    /// Maps the model merge strategy to LibGit2Sharp's fast-forward option. An unlisted value
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public static FastForwardStrategy ToLibGit(this MergeStrategy value) => value switch
    {
        MergeStrategy.Default => FastForwardStrategy.Default,
        MergeStrategy.FastForwardOnly => FastForwardStrategy.FastForwardOnly,
        MergeStrategy.NoFastForward => FastForwardStrategy.NoFastForward,
        _ => throw new ArgumentOutOfRangeException(nameof(value))
    };


    public static GitCherryPickResult FromLibGit(this CherryPickResult source)
    {
        Ensure.Any.IsNotNull(source, nameof(source));

        // The commit is null when the cherry-pick produced no commit, for example on conflicts,
        // and the status is still mapped.
        return new GitCherryPickResult(source.Commit?.FromLibGit(), source.Status.FromLibGit());
    }

    /// <summary>
    /// Only CherryPicked and Conflicts are recognised, and any other value throws.
    /// </summary>
    public static GitCherryPickStatus FromLibGit(this CherryPickStatus source) => source switch
    {
        CherryPickStatus.CherryPicked => GitCherryPickStatus.CherryPicked,
        CherryPickStatus.Conflicts => GitCherryPickStatus.Conflicts,
        _ => throw new ArgumentOutOfRangeException($"The value {source} is not a cherry pick status")
    };

    /// <summary>
    /// Each of the four listed merge statuses maps to the model status of the same name, and any
    /// other value throws.
    /// </summary>
    public static GitMergeStatus FromLibGit(this MergeStatus source) => source switch
    {
        MergeStatus.Conflicts => GitMergeStatus.Conflicts,
        MergeStatus.FastForward => GitMergeStatus.FastForward,
        MergeStatus.NonFastForward => GitMergeStatus.NonFastForward,
        MergeStatus.UpToDate => GitMergeStatus.UpToDate,
        _ => throw new ArgumentOutOfRangeException($"The value {source} is not a valid merge status")
    };

    /// <summary>
    /// NotFound and UncommittedChanges are passed through as statuses rather than thrown, and only
    /// unlisted values throw.
    /// </summary>
    public static GitApplyStashStatus FromLibGit(this StashApplyStatus source) => source switch
    {
        StashApplyStatus.Applied => GitApplyStashStatus.Applied,
        StashApplyStatus.Conflicts => GitApplyStashStatus.Conflicts,
        StashApplyStatus.NotFound => GitApplyStashStatus.NotFound,
        StashApplyStatus.UncommittedChanges => GitApplyStashStatus.UncommittedChanges,
        _ => throw new ArgumentOutOfRangeException($"The value {source} is not a valid apply stash status")
    };

    public static GitRemote FromLibGit(this Remote source, GitRepository repository)
    {
        Ensure.Any.IsNotNull(source, nameof(source));
        Ensure.Any.IsNotNull(repository, nameof(repository));

        return new GitRemote(repository, source.Name)
        {
            Url = ToUri(source.Url),
            PushUrl = ToUri(source.PushUrl)
        };
    }

    /// <summary>
    /// A remote in the short SSH form, user@host:path, is read as ssh://user@host/path.
    /// </summary>
    private static Uri ToUri(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri : new Uri(Regex.Replace(url, "^([^:/]+):", "ssh://$1/"));
}
