/*
 * Wraps LibGit2Sharp so the rest of the application can run git operations on repositories found
 * at GitRepository.Path, including stashes, branches, commits, tags, remotes, staging, merges,
 * fetches, pushes and pulls, while passing around only its own Git* model types. Most public
 * methods follow one shape: check arguments with EnsureThat, take the instance-wide semaphore
 * through WaitForLock, open a fresh Repository that the using block disposes before returning,
 * convert results with FromLibGit extensions, turn library failures into VersionControlException,
 * and call ReleaseLock in finally. No Repository handle is kept between calls, so each call reads
 * the on-disk state as it is at that moment. Clone and CreateSignatureFromProfile never take the
 * lock, and a few methods return early before taking it. The injected file service covers what
 * LibGit2Sharp isn't asked for: reading MERGE_HEAD and MERGE_MSG, and checking a clone
 * destination.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using LibGit2Sharp;

namespace Evmeto.RunbookStudio.VersionControl.Core
{
    /// <summary>
    /// The methods share no repository handle. The only shared mutable state is the semaphore and
    /// the disposed flag, so the lock is what stops two locked calls on one instance from running
    /// at the same time, even when they target different repositories.
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantTypeArgumentsOfMethod")]
    public sealed class GitClient : IGitClient
    {
        /// <summary>
        /// Used only by GetMergeHead, GetMergeMessage and ThrowIfCloneDestinationIsInvalid, for
        /// file and directory checks and first-line reads outside LibGit2Sharp.
        /// </summary>
        private readonly IFileService _fileService;
        /// <summary>
        /// Set by Dispose. After that, WaitForLock and ReleaseLock skip the semaphore entirely, so
        /// later calls still run but without mutual exclusion.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// An initial and maximum count of one turns this into a mutual-exclusion lock over every
        /// locking method of the instance. SemaphoreSlim isn't reentrant, so code that holds it
        /// must never call another locking public method of this class, or the thread blocks on
        /// itself. The private helpers called inside locked sections, such as GetMergeMessage and
        /// CreateRepository, don't take it.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public GitClient(IFileService fileService)
        {
            _fileService = fileService;
        }

        /// <inheritdoc />
        public GitStash AddStash(GitRepository repository, GitProfile profile, string? message = null)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(profile, nameof(profile));

            // Arguments are validated before the lock is taken, so a bad argument throws without
            // acquiring or releasing the semaphore. The matching ReleaseLock sits in finally, so
            // every path out of the try frees it, including exceptions.
            WaitForLock();

            try
            {
                // Opened for this call only and disposed by the using block before finally
                // releases the lock, so the native handle is closed while the lock is still held.
                using (var repo = CreateRepository(repository.Path))
                {
                    var signature = CreateSignatureFromProfile(profile);
                    // IncludeUntracked puts untracked files into the stash as well, so they
                    // disappear from the working tree along with tracked changes. A null or empty
                    // message selects the overload without a message, which leaves the stash
                    // message to the library's default.
                    var stash = message.IsNullOrEmpty()
                                    ? repo.Stashes.Add(signature, StashModifiers.IncludeUntracked)
                                    : repo.Stashes.Add(signature, message, StashModifiers.IncludeUntracked);
                    return stash.FromLibGit(repository);
                }
            }
            catch (Exception exc)
            {
                // Catches every exception type, not only LibGit2SharpException, and wraps it with
                // the original as the inner exception.
                throw TeamExceptionFactory.NewVersionControlException("Failed to create stash", exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public GitApplyStashStatus ApplyStash(GitRepository repository, int index)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // The index counts from the newest stash, so 0 is the most recent. Applying
                    // keeps the stash in the list, unlike PopStash, and outcomes such as conflicts
                    // come back as the returned status.
                    var result = repo.Stashes.Apply(index);
                    return result.FromLibGit();
                }
            }
            catch (LibGit2SharpException exc)
            {
                // Only LibGit2SharpException is wrapped here. Other exception types pass through
                // unchanged, including the VersionControlException that CreateRepository throws.
                throw TeamExceptionFactory.NewVersionControlException($"Failed to apply stash at index {index}", exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Counts how many commits the first branch's tip is ahead of and behind the second's. For
        /// example, if the first branch has three commits the second lacks, and the second has one
        /// commit the first lacks, the result carries 3 ahead and 1 behind.
        /// </summary>
        public GitHistoryDivergence CalculateDivergence(
            GitRepository repository,
            GitBranch firstBranch,
            GitBranch secondBranch)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(firstBranch, nameof(firstBranch));
            Ensure.Any.IsNotNull(secondBranch, nameof(secondBranch));

            // The empty result is returned before the lock is taken and without opening the
            // repository.
            if (firstBranch.IsDetached || secondBranch.IsDetached)
            {
                // Can't calculate divergence between detached heads and one of the branches.
                return new GitHistoryDivergence();
            }

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Branches are looked up by friendly name, which for remote-tracking branches
                    // includes the remote prefix, as in origin/main.
                    var firstGitBranch = repo.Branches[firstBranch.FriendlyName] ?? throw TeamExceptionFactory.BranchNotFoundException(firstBranch);
                    var secondGitBranch = repo.Branches[secondBranch.FriendlyName] ?? throw TeamExceptionFactory.BranchNotFoundException(secondBranch);

                    // Divergence is computed from the two tip commits only, so uncommitted
                    // working-tree changes play no part.
                    var divergence = repo.ObjectDatabase.CalculateHistoryDivergence(
                        firstGitBranch.Tip,
                        secondGitBranch.Tip);

                    return new GitHistoryDivergence(divergence.AheadBy, divergence.BehindBy);
                }
            }
            catch (Exception exc)
            {
                // Every failure here, including branch-not-found, is replaced by a new
                // VersionControlException that carries the original message text but not the
                // original exception.
                throw new VersionControlException(
                    $"Failed to calculate divergence between {firstBranch} and {secondBranch}. Reason: {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Checks out the named branch and returns the resulting head. A branch already marked
        /// IsHead is returned exactly as passed in, without taking the lock or opening the
        /// repository.
        /// </summary>
        public GitBranch Checkout(GitRepository repository, GitBranch branch)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(branch, nameof(branch));

            if (branch.IsHead)
            {
                return branch;
            }

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // The lookup uses the friendly name, so a remote branch arrives here as
                    // something like origin/pr-66 and takes the IsRemote path below.
                    var actualBranch = repo.Branches[branch.FriendlyName] ?? throw TeamExceptionFactory.BranchNotFoundException(branch);

                    if (actualBranch.IsRemote)
                    {
                        // Checking out a remote branch such as 'origin/pr-66' directly puts the repo in a detached head state.
                        // Instead, check out a local branch called 'pr-66' that tracks the 'origin/pr-66' branch,
                        // creating it first if it doesn't exist.
                        var trackingBranchName = GetTrackingBranchName(branch.FriendlyName);
                        // For example, origin/pr-66 gives pr-66. See GetTrackingBranchName for
                        // names that contain more than one slash.
                        Branch trackingBranch = repo.Branches[trackingBranchName];

                        // A new local branch is created at the remote branch's tip, and its
                        // tracked branch is then set to the remote's canonical name, such as
                        // refs/remotes/origin/pr-66. Update returns a refreshed branch object,
                        // which is why the variable is reassigned.
                        if (trackingBranch == null)
                        {
                            trackingBranch = repo.CreateBranch(trackingBranchName, actualBranch.Tip);
                            trackingBranch = repo.Branches.Update(
                                trackingBranch,
                                b =>
                            {
                                b.TrackedBranch = actualBranch.CanonicalName;
                            });
                        }
                        else if (trackingBranch.RemoteName.NotEqualsIgnoreCase(actualBranch.RemoteName))
                        {
                            // An existing local branch with the target name whose remote differs
                            // (ignoring case) is refused rather than repointed. One that tracks
                            // the same remote is checked out as it is, even if it follows a
                            // different branch there.
                            throw TeamExceptionFactory.TrackingBranchAlreadyExistsException(trackingBranch);
                        }

                        // Checking out the local tracking branch keeps HEAD attached, and the
                        // converted new head is returned.
                        return Commands.Checkout(repo, trackingBranch).FromLibGit(repository);
                    }

                    return Commands.Checkout(repo, actualBranch).FromLibGit(repository);
                }
            }
            catch (LibGit2SharpException exc)
            {
                // LibGit2Sharp failures keep the original as the inner exception. Any other
                // exception type propagates unwrapped.
                throw new VersionControlException($"Failed to checkout branch '{branch.FriendlyName}'. {exc.Message}", exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public GitBranch Checkout(GitRepository repository, GitCommit commit)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(commit, nameof(commit));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // When HEAD already points at the requested commit, the current head is
                    // returned without a checkout. The comparison ignores case but uses the full
                    // SHA, so an abbreviated id never takes this shortcut and goes through Lookup
                    // instead.
                    if (repo.Head.Tip.Sha.EqualsIgnoreCase(commit.Id))
                    {
                        return repo.Head.FromLibGit(repository) ?? throw CheckoutFailedException(commit);
                    }

                    // Lookup returns null for an id that resolves to no commit, and that null is
                    // turned into the commit-not-found exception.
                    var libCommit = repo.Lookup<Commit>(commit.Id) ?? throw TeamExceptionFactory.CommitNotFoundException(commit.Id);
                    // Checking out a commit rather than a branch leaves HEAD detached at that
                    // commit. A null conversion of the new head becomes an exception, so the
                    // method never returns null.
                    return Commands.Checkout(repo, libCommit).FromLibGit(repository) ?? throw CheckoutFailedException(commit);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to checkout commit '{commit}'. {exc.Message}", exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// These helpers only build exceptions; callers throw them, which lets them sit on the
        /// right side of a ?? throw expression.
        /// </summary>
        private VersionControlException CheckoutFailedException(GitCommit commit)
        {
            return new VersionControlException("Failed to checkout commit " + commit.Id);
        }

        private VersionControlException CheckoutFailedException(GitBranch branch)
        {
            return new VersionControlException("Failed to checkout commit " + branch.FriendlyName);
        }

        /// <summary>
        /// Used by CreateBranch when the checkout of a freshly created branch yields no convertible
        /// head.
        /// </summary>
        private VersionControlException CheckoutBranchFailedException(string branchName)
        {
            return new VersionControlException("Failed to checkout commit " + branchName);
        }

        /// <inheritdoc />
        public GitCherryPickResult CherryPick(GitRepository repository, GitProfile profile, GitCommit commit)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(profile, nameof(profile));
            Ensure.Any.IsNotNull(commit, nameof(commit));

            WaitForLock();

            try
            {
                // The signature goes through the application's GitSignature type and is stamped
                // with the current local time before the repository is opened. The ! operators on
                // Name and Email only silence nullable warnings; they perform no check.
                Signature signature = new GitSignature(profile.Name!, profile.Email!, DateTimeOffset.Now).ToLibGit();
                using (var repo = CreateRepository(repository.Path))
                {
                    // The commit is looked up by id, and the pick is applied on top of whatever
                    // HEAD currently is. The outcome, including conflicts, is reported through the
                    // converted result rather than an exception.
                    var commitToPick = repo.Lookup<Commit>(commit.Id);
                    var result = repo.CherryPick(commitToPick, signature);
                    return result.FromLibGit();
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to cherry pick commit. " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Clones into the destination and returns a model for the new repository. It never takes
        /// the semaphore, so it can overlap with other operations on this instance.
        /// </summary>
        public GitRepository Clone(Uri sourceUri, string destination, GitHostProfile? credentials)
        {
            Ensure.Any.IsNotNull(sourceUri, nameof(sourceUri));
            Ensure.String.IsNotNull(destination, nameof(destination));
            // Runs outside the try, so its VersionControlException reaches the caller directly
            // instead of being rewrapped by the catch blocks below. It is checked before any
            // network work starts.
            ThrowIfCloneDestinationIsInvalid(destination);

            try
            {
                // Credentials come from the host profile's handler and apply to the fetch that the
                // clone performs.
                var options = new CloneOptions
                {
                    FetchOptions =
                    {
                        CredentialsProvider = credentials.CreateCredentialsHandler()
                    }
                };

                // AbsoluteUri gives the full escaped form of the source address.
                Repository.Clone(sourceUri.AbsoluteUri, destination, options);

                // The name is the last segment of destination; for example, C:\repos\runbooks
                // gives runbooks. A destination that ends in a directory separator gives an empty
                // name, because Path.GetFileName returns an empty string then. LastOpened is set
                // in local time here, whereas Open uses UTC.
                return new GitRepository(Path.GetFileName(destination), destination)
                {
                    LastOpened = DateTimeOffset.Now
                };
            }
            catch (LibGit2SharpException exc)
            {
                // Library errors get a message that includes the source URI, with the original
                // kept as the inner exception.
                throw TeamExceptionFactory.NewVersionControlException(
                    $"Failed to clone repository from {sourceUri.AbsoluteUri}. {exc.Message}",
                    exc);
            }
            catch (Exception exc)
            {
                // Any other exception type gets a generic message, again with the original
                // attached.
                throw TeamExceptionFactory.NewVersionControlException("Failed to clone repository", exc);
            }
        }

        /// <summary>
        /// Commits the staged index, with the profile as both author and committer. When isAmending
        /// is set, the previous HEAD commit is replaced instead of a new commit being added on top.
        /// </summary>
        public void Commit(GitRepository repository, GitProfile profile, string? commitMessage, bool isAmending = false)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(profile, nameof(profile));
            // A null or empty message is rejected before the lock is taken.
            EnsureArg.IsNotNullOrEmpty(commitMessage);

            WaitForLock();

            try
            {
                Signature signature = new GitSignature(profile.Name!, profile.Email!, DateTimeOffset.Now).ToLibGit();
                // PrettifyMessage makes the library clean up whitespace in the message before
                // storing it.
                var options = new CommitOptions { PrettifyMessage = true, AmendPreviousCommit = isAmending };

                using (var repo = CreateRepository(repository.Path))
                {
                    // The same signature object serves as author and committer, so both carry the
                    // same timestamp.
                    repo.Commit(commitMessage, signature, signature, options);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to commit changes. " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Finishes a merge that stopped, typically after the conflicts have been resolved and
        /// staged. If the repository isn't in the middle of a merge, it returns without committing
        /// anything.
        /// </summary>
        public void CommitMerge(GitRepository repository, GitProfile profile)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(profile, nameof(profile));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // This state check runs under the lock, so the merge state can't change
                    // between the check and the commit through another call on this instance.
                    if (repo.Info.CurrentOperation != CurrentOperation.Merge)
                    {
                        return;
                    }

                    Signature signature = new GitSignature(profile.Name!, profile.Email!, DateTimeOffset.Now).ToLibGit();
                    var options = new CommitOptions { PrettifyMessage = true };

                    // The message comes from GetMergeMessage, which tries MERGE_MSG, then
                    // MERGE_HEAD, then a fixed fallback.
                    var message = GetMergeMessage(repo);
                    repo.Commit(message, signature, signature, options);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to commit changes. " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public GitTag CreateAnnotatedTag(GitRepository repository, GitProfile profile, string tagName, string message)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(profile, nameof(profile));
            Ensure.String.IsNotNullOrEmpty(tagName, nameof(tagName));
            Ensure.String.IsNotNullOrEmpty(message, nameof(message));

            WaitForLock();

            try
            {
                // The tagger signature comes from CreateSignatureFromProfile and is stamped with
                // the current local time.
                var signature = CreateSignatureFromProfile(profile);
                using (var repo = CreateRepository(repository.Path))
                {
                    // This ApplyTag overload tags the commit that HEAD points at. The other
                    // CreateAnnotatedTag overload takes an explicit target instead.
                    var result = repo.ApplyTag(tagName, signature, message);
                    return result.FromLibGit(repository);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to create tag '{tagName}'. {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Creates an annotated tag on an explicit target. objectish is any revision expression the
        /// library can resolve, such as a full or short SHA, a branch name or HEAD~1.
        /// </summary>
        public GitTag CreateAnnotatedTag(GitRepository repository, GitProfile profile, string objectish, string tagName, string message)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(profile, nameof(profile));
            // objectish is only checked for null here, so an empty value reaches ApplyTag.
            Ensure.Any.IsNotNull(objectish, nameof(objectish));
            Ensure.String.IsNotNullOrEmpty(tagName, nameof(tagName));
            Ensure.String.IsNotNullOrEmpty(message, nameof(message));

            WaitForLock();

            try
            {
                var signature = CreateSignatureFromProfile(profile);
                using (var repo = CreateRepository(repository.Path))
                {
                    var result = repo.ApplyTag(tagName, objectish, signature, message);
                    return result.FromLibGit(repository);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to create tag '{tagName}'. Reason: {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public GitBranch CreateBranch(GitRepository repository, string branchName)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.String.IsNotNullOrEmpty(branchName, nameof(branchName));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // The branch is created at the current HEAD commit and isn't checked out, so
                    // HEAD stays where it was.
                    var branch = repo.CreateBranch(branchName);
                    // A null conversion is turned into an exception, so the method never returns
                    // null.
                    return branch.FromLibGit(repository) ?? throw new VersionControlException("Failed to create branch " + branchName + ".");
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to create branch {branchName}. {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Unlike the single-name overload, this one also checks the new branch out, so HEAD ends
        /// up on it.
        /// </summary>
        public GitBranch CreateBranch(GitRepository repository, string branchName, string commitId)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.String.IsNotNullOrEmpty(branchName, nameof(branchName));
            Ensure.Any.IsNotNull(commitId, nameof(commitId));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // commitId is resolved by the library, so any commit expression it accepts
                    // will work here.
                    var result = repo.CreateBranch(branchName, commitId);
                    var checkedOutBranch = Commands.Checkout(repo, result);
                    return checkedOutBranch.FromLibGit(repository) ?? throw CheckoutBranchFailedException(branchName);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to create branch {branchName}. {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void CreateRemote(GitRepository repository, string remoteName, Uri uri)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.String.IsNotNullOrEmpty(remoteName, nameof(remoteName));
            Ensure.Any.IsNotNull(uri, nameof(uri));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // The remote is added under the given name with the URI's full escaped form. A
                    // name that is already in use surfaces as a library error.
                    repo.Network.Remotes.Add(remoteName, uri.AbsoluteUri);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to add the remote. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Creates a lightweight tag: a plain ref to objectish with no tagger, date or message,
        /// unlike CreateAnnotatedTag.
        /// </summary>
        public GitTag CreateTag(GitRepository repository, string objectish, string tagName)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.String.IsNotNullOrEmpty(tagName, nameof(tagName));
            Ensure.String.IsNotNullOrEmpty(objectish, nameof(objectish));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    var result = repo.ApplyTag(tagName, objectish);
                    return result.FromLibGit(repository);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to create tag '{tagName}'. {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void DiscardChanges(GitRepository repository, string file)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.String.IsNotNullOrEmpty(file, nameof(file));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // If the file is new, we need to remove the file
                    var status = repo.RetrieveStatus(file);
                    // The comparison is exact equality, so a status made of several flags, such as
                    // NewInIndex together with ModifiedInWorkdir, doesn't match here and takes the
                    // checkout path.
                    if (status == FileStatus.NewInIndex || status == FileStatus.NewInWorkdir)
                    {
                        // Passing true removes the file from the working directory as well, so the
                        // new file is both unstaged and deleted from disk.
                        Commands.Remove(repo, file, true);
                    }
                    else
                    {
                        // If the file ISN'T new, check it out to get the original content back
                        var checkoutOptions = new CheckoutOptions { CheckoutModifiers = CheckoutModifiers.Force };
                        // Force overwrites local edits to the file with its content from the HEAD
                        // tip commit.
                        repo.CheckoutPaths(repo.Head.Tip.Sha, new[] { file }, checkoutOptions);
                    }
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to discard changes. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void DiscardAllChanges(GitRepository repository)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // The hard reset runs first and restores every tracked file and the index to
                    // HEAD. A reset leaves untracked files alone, so they are removed separately
                    // afterwards.
                    repo.Reset(ResetMode.Hard.ToGit(), repo.Head.Tip);
                    repo.RemoveUntrackedFiles();
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to discard changes. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void DropStash(GitRepository repository, int index)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Index 0 is the newest stash. Removing one shifts every older stash down by
                    // one index, so indexes taken from an earlier ListStashes call go stale after
                    // a drop.
                    repo.Stashes.Remove(index);
                }
            }
            catch (Exception exc)
            {
                // Catches every exception type and keeps the original as the inner exception.
                throw TeamExceptionFactory.NewVersionControlException($"Failed to drop stash at index {index}", exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void Fetch(GitRepository repository, GitRemote remote, GitHostProfile? credentials = null)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(remote, nameof(remote));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // A null profile leaves the credentials provider unset.
                    var fetchOptions = new FetchOptions { CredentialsProvider = credentials != null ? credentials.CreateCredentialsHandler() : null };
                    // The remote is looked up first so that an unknown name fails with the
                    // remote-not-found exception; its configured fetch refspecs are then reused.
                    var actualRemote = repo.Network.Remotes[remote.Name] ?? throw TeamExceptionFactory.RemoteNotFoundException(remote);
                    // The remote's own configured refspecs are used, so this fetches exactly what
                    // that remote's configuration asks for.
                    var refSpecs = actualRemote.FetchRefSpecs.Select(x => x.Specification);

                    // The remote is passed to Fetch by name rather than as the object looked up
                    // above.
                    Commands.Fetch(repo, remote.Name, refSpecs, fetchOptions, string.Empty);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException(
                    $"Failed to fetch from {remote}. Reason: {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void ForcePush(GitRepository repository, GitBranch branch, GitHostProfile? profile = null)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(branch, nameof(branch));

            WaitForLock();

            try
            {
                // The repository is opened with new Repository directly, so a failure to open is a
                // LibGit2SharpException and gets this method's message, not CreateRepository's.
                using (var repo = new Repository(repository.Path))
                {
                    var branchToPush = repo.Branches[branch.FriendlyName] ?? throw TeamExceptionFactory.BranchNotFoundException(branch);
                    // The remote comes from the branch's upstream configuration, so the branch
                    // must already track a remote branch.
                    var remoteName = branchToPush.RemoteName;
                    var remote = repo.Network.Remotes[remoteName] ?? throw TeamExceptionFactory.RemoteNotFoundException(remoteName);

                    // The leading + forces the update even when it isn't a fast-forward. For
                    // example, a local feature branch tracking origin/feature gives
                    // +refs/heads/feature:refs/heads/feature, which overwrites the remote branch
                    // with the local one.
                    string spec = $"+{branchToPush.CanonicalName}:{branchToPush.UpstreamBranchCanonicalName}";

                    var options = new PushOptions
                    {
                        CredentialsProvider = profile != null ? profile.CreateCredentialsHandler() : null
                    };

                    repo.Network.Push(remote, spec, options);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException(
                    $"Failed to force push branch {branch} to its remote. Reason: {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public string GetBlobContentText(GitRepository repository, string blobId)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.String.IsNotNullOrEmpty(blobId, nameof(blobId));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Lookup returns null for an unknown id, and that null becomes the
                    // blob-not-found exception.
                    var blob = repo.Lookup<Blob>(blobId) ?? throw TeamExceptionFactory.BlobNotFoundException(blobId);
                    // The content is read as UTF-8 unless it starts with a byte order mark, which
                    // this StreamReader constructor detects and follows. The content is always
                    // decoded as text, whatever it holds.
                    using (var reader = new StreamReader(blob.GetContentStream(), System.Text.Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to retrieve blob " + blobId + ". Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public IList<GitChangeEntry> GetChangesForCommit(GitRepository repository, GitCommit commit)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(commit, nameof(commit));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    var libCommit = repo.Lookup<Commit>(commit.Id) ?? throw TeamExceptionFactory.CommitNotFoundException(commit.Id);

                    // Only the first parent is compared, so a merge commit shows its changes
                    // relative to the branch it was merged into. A root commit has no parent; the
                    // null tree then compares it against an empty tree, so every file appears as
                    // added.
                    var firstParent = libCommit.Parents.FirstOrDefault();
                    var changes = repo.Diff.Compare<TreeChanges>(firstParent?.Tree, libCommit.Tree);
                    return changes.Select(x => x.FromLibGit()).ToList();
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to retrieve commit details from repository. " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public Optional<GitCommit> GetCommit(GitRepository repository, string commitId)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.String.IsNotNullOrEmpty(commitId, nameof(commitId));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Lookup returns null for an id that resolves to nothing. The null-conditional
                    // call below passes that null on to the Optional return instead of throwing.
                    var commit = repo.Lookup<Commit>(commitId);

                    return commit?.FromLibGit();
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to retrieve commit '" + commitId + "'. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public GitConflict GetConflict(GitRepository repository, string path)
        {
            // path isn't checked for null or empty. It serves as the key into the index's conflict
            // list.
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    var conflict = repo.Index.Conflicts[path] ?? throw TeamExceptionFactory.ConflictNotFoundException(path);
                    return conflict.FromLibGit();
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to retrieve conflict. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public Optional<GitCommit> GetLastCommit(GitRepository repository)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // With no starting point set, the filter walks from HEAD, and time sorting
                    // puts the newest commits first, so FirstOrDefault gives the most recent
                    // commit reachable from HEAD.
                    var filter = new CommitFilter { SortBy = CommitSortStrategies.Time };

                    // Select is lazy, so only the first commit is converted. An empty history
                    // gives no value.
                    return repo.Commits.QueryBy(filter).Select(x => x.FromLibGit()).FirstOrDefault();
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to retrieve commits from repository. Reason " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public GitBranch? GetMergeHead(GitRepository repository)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Every early exit below returns null rather than throwing, so null means no
                    // mergeable branch was identified.
                    if (repo.Info.CurrentOperation != CurrentOperation.Merge)
                    {
                        return null;
                    }

                    // MERGE_HEAD in the git directory holds the SHA of the commit being merged in.
                    // The path is joined with a backslash separator.
                    var path = repo.Info.Path + @"\MERGE_HEAD";

                    if (!_fileService.FileExists(path))
                    {
                        return null;
                    }

                    // Only the first line is read, so if several heads are being merged, only the
                    // first one is considered.
                    var mergeHead = _fileService.ReadFirstLine(path);

                    if (mergeHead.IsNullOrEmpty())
                    {
                        return null;
                    }

                    // Local and remote branches are searched alike, and the first whose tip equals
                    // that SHA wins, so when several branches point there, the collection's order
                    // decides. If the merged commit is no longer any branch's tip, the result is
                    // null.
                    var branch = repo.Branches.FirstOrDefault(
                        x => x.Tip.Sha.Equals(mergeHead, StringComparison.OrdinalIgnoreCase));

                    return branch?.FromLibGit(repository);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to retrieve merge head. Reason " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void HardReset(GitRepository repository)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Resets the index and working tree to the HEAD commit but leaves untracked
                    // files, which is where it differs from DiscardAllChanges.
                    repo.Reset(ResetMode.Hard.ToGit(), repo.Head.Tip);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to perform hard reset. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public GitRepository Init(string path)
        {
            Ensure.String.IsNotNullOrEmpty(path, nameof(path));

            WaitForLock();

            try
            {
                // Creates a non-bare repository. The returned model has no LastOpened set, unlike
                // the ones from Clone and Open.
                Repository.Init(path);
                return new GitRepository(Path.GetFileName(path), path);
            }
            catch (LibGit2SharpException exc)
            {
                throw TeamExceptionFactory.NewVersionControlException($"Failed to init repository at {path}.", exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public bool IsMerging(GitRepository repository)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // True only for a plain merge in progress. A rebase, cherry-pick or revert in
                    // progress gives false.
                    return repo.Info.CurrentOperation == CurrentOperation.Merge;
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to merge status. Reason " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public bool IsTracked(GitRepository repository, string filePath)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.String.IsNotNullOrEmpty(filePath, nameof(filePath));

            // This check runs before the lock is taken. When the path relative to the repository
            // root starts with ..\, the file lies above the root, and the answer is false without
            // opening the repository. Only the backslash form is matched.
            var relativePath = filePath.GetRelativePath(repository.Path!);
            if (relativePath.StartsWith(@"..\", StringComparison.Ordinal))
            {
                // The file is outside the repository, and so cannot be part of it.
                return false;
            }

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // A file that is staged but never committed (NewInIndex) counts as tracked,
                    // and so does one that is modified or deleted. Only the three statuses listed
                    // give false.
                    var status = repo.RetrieveStatus(filePath);
                    if (status == FileStatus.Nonexistent || status == FileStatus.NewInWorkdir || status == FileStatus.Ignored)
                    {
                        // Ignore unknown files, files that are only in the workdir, and ignored files
                        return false;
                    }

                    return true;
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to merge status. Reason " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public IList<GitBranch> ListBranches(GitRepository repository)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Includes local and remote-tracking branches. Any branch whose conversion
                    // gives null is dropped.
                    var branches = repo.Branches.Select(x => x.FromLibGit(repository)).Where(x => x != null).ToList();

                    // When HEAD is detached, no listed branch is the head, so the detached head is
                    // appended to let callers still find the current position.
                    if (branches.Any(x => x.IsHead))
                    {
                        return branches;
                    }

                    var head = repo.Head?.FromLibGit(repository);

                    if (head != null)
                    {
                        branches.Add(head);
                    }

                    return branches;
                }
            }
            catch (Exception exc)
            {
                throw new VersionControlException("Failed to retrieve branches. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public IList<GitBranch> ListBranchesContainingCommit(GitRepository repository, GitCommit commit)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(commit, nameof(commit));

            var branches = new List<GitBranch>();

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Remote-tracking branches are never considered. This query is lazy and is
                    // enumerated again by each pass below.
                    var localBranches = repo.Branches.Where(x => !x.IsRemote);

                    // Check to see if the branch tip is the desired commit
                    foreach (var branch in localBranches)
                    {
                        // First pass: collect the branches whose tip is exactly the commit,
                        // ignoring case in the SHA.
                        if (branch.Tip.Sha.EqualsIgnoreCase(commit.Id))
                        {
                            branches.Add(branch.FromLibGit(repository));
                        }
                    }

                    // If any branch has the commit at its tip, only those branches are returned,
                    // even if other branches contain the commit further back in their history.
                    if (branches.Any())
                    {
                        return branches;
                    }

                    // No branches have the commit checked out, so check each branch to see if it's contained in the history of the commit
                    foreach (var branch in localBranches)
                    {
                        // The second pass walks each branch's full history from its tip, which
                        // costs one history walk per local branch. For example, with main at C3
                        // (history C1 to C3) and feature at F1 whose parent is C2, asking for C2
                        // returns both main and feature.
                        var filter = new CommitFilter { IncludeReachableFrom = branch };

                        if (repo.Commits.QueryBy(filter).Any(x => x.Sha.EqualsIgnoreCase(commit.Id)))
                        {
                            branches.Add(branch.FromLibGit(repository));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw new VersionControlException("Failed to retrieve branches. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }

            // The branches whose history contains the commit; may be empty (such as when a branch has been deleted)
            return branches;
        }

        /// <inheritdoc />
        public IList<GitCommit> ListCommits(GitRepository repository, GitBranch branch)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(branch, nameof(branch));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Walks every commit reachable from branch.Tip, newest first by time. For
                    // merge histories, this includes commits from branches that were merged in.
                    var filter = new CommitFilter { IncludeReachableFrom = branch.Tip, SortBy = CommitSortStrategies.Time };

                    return repo.Commits.QueryBy(filter).Select(x => x.FromLibGit()).ToList();
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to retrieve commits for branch {branch}. Reason: {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public IList<GitCommit> ListCommits(GitRepository repository)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                // No starting point is set, so the walk begins at HEAD. This lists HEAD's history,
                // not every branch's.
                var filter = new CommitFilter { SortBy = CommitSortStrategies.Time };

                using (var repo = CreateRepository(repository.Path))
                {
                    return repo.Commits.QueryBy(filter).Select(x => x.FromLibGit()).ToList();
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to retrieve commits from repository. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public IList<GitRemote> ListRemotes(GitRepository repository)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Remotes are converted against the repository model so each result knows
                    // which repository it belongs to.
                    return repo.Network.Remotes.Select(x => x.FromLibGit(repository)).ToList();
                }
            }
            catch (Exception exc)
            {
                throw new VersionControlException("Failed to retrieve remote details. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public IList<GitStash> ListStashes(GitRepository repository)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Stashes come back in stash order, newest at index 0, matching the indexes
                    // that ApplyStash, PopStash and DropStash take.
                    return repo.Stashes.Select(x => x.FromLibGit(repository)).ToList();
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to retrieve stashes from repository. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public IList<GitTag> ListTags(GitRepository repository)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                // The repository is opened directly, and the catch below takes any exception type,
                // so open failures also get this method's message.
                using (var repo = new Repository(repository.Path))
                {
                    return repo.Tags.Select(x => x.FromLibGit(repository)).ToList();
                }
            }
            catch (Exception exc)
            {
                throw new VersionControlException("Failed to retrieve tags from repository. " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public GitMergeStatus Merge(GitRepository repository, GitProfile profile, GitBranch branch)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(profile, nameof(profile));
            Ensure.Any.IsNotNull(branch, nameof(branch));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    var mergeBranch = repo.Branches[branch.FriendlyName] ?? throw TeamExceptionFactory.BranchNotFoundException(branch);
                    // This signature is built directly with the current local time, not through
                    // CreateSignatureFromProfile.
                    var signature = new Signature(profile.Name!, profile.Email!, DateTimeOffset.Now);

                    // With the default strategy, the branch pointer is moved when HEAD is an
                    // ancestor of the merged branch; otherwise a merge commit is made. Conflicts
                    // leave the repository mid-merge, to be finished through CommitMerge.
                    var options = new MergeOptions { FastForwardStrategy = FastForwardStrategy.Default };

                    var result = repo.Merge(mergeBranch, signature, options);

                    // Only the converted status is returned; the resulting commit, if any, is not.
                    return result.Status.FromLibGit();
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to merge {branch}.a {exc.Message}", exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public GitRepository Open(string path)
        {
            Ensure.String.IsNotNullOrEmpty(path, nameof(path));

            WaitForLock();

            try
            {
                // Constructing the Repository is the validation step: a path that isn't a
                // repository throws, and the handle is closed again at once.
                using (new Repository(path))
                {
                    return new GitRepository(Path.GetFileName(path), path)
                    {
                        // Whenever we open a repo, we want to set the last opened time to now.
                        LastOpened = DateTimeOffset.UtcNow
                    };
                }
            }
            catch (Exception exc)
            {
                // Any failure, not only a library one, becomes the open-repository exception.
                throw TeamExceptionFactory.OpenRepositoryException(exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public GitApplyStashStatus PopStash(GitRepository repository, int index)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Pop applies the stash and removes it from the list only when applying
                    // succeeded, so a failed pop keeps the stash available.
                    var result = repo.Stashes.Pop(index);
                    return result.FromLibGit();
                }
            }
            catch (Exception exc)
            {
                throw TeamExceptionFactory.NewVersionControlException($"Failed to drop stash at index {index}", exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public MergeResult Pull(GitRepository repository, GitProfile profile, MergeStrategy mergeStrategy, GitHostProfile? credentials = null)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(profile, nameof(profile));

            WaitForLock();

            try
            {
                // The repository is opened directly, so a failure to open is caught below as a
                // LibGit2SharpException.
                using (var repo = new Repository(repository.Path))
                {
                    // Pull fetches and then merges the current branch's upstream into it, so the
                    // checked-out branch needs a tracked remote branch. mergeStrategy is mapped to
                    // the fast-forward strategy of the merge step.
                    var options = new PullOptions
                    {
                        FetchOptions = new FetchOptions
                        {
                            CredentialsProvider = credentials != null ? credentials.CreateCredentialsHandler() : null
                        },
                        MergeOptions = new MergeOptions
                        {
                            FastForwardStrategy = mergeStrategy.ToLibGit()
                        }
                    };

                    var signature = new Signature(profile.Name!, profile.Email!, DateTimeOffset.Now);

                    var result = Commands.Pull(repo, signature, options);
                    return result.FromLibGit();
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to pull from remote. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void Push(GitRepository repository, GitBranch branch, GitHostProfile? credentials = null)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(branch, nameof(branch));

            WaitForLock();

            try
            {
                using (var repo = new Repository(repository.Path))
                {
                    var branchToPush = repo.Branches[branch.FriendlyName] ?? throw TeamExceptionFactory.BranchNotFoundException(branch);

                    var options = new PushOptions
                    {
                        CredentialsProvider = credentials != null ? credentials.CreateCredentialsHandler() : null
                    };
                    // This overload pushes to the branch's configured upstream, which
                    // SetUpstreamBranch can set. A branch with no upstream can't be pushed this
                    // way.
                    repo.Network.Push(branchToPush, options);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException(
                    $"Failed to push branch {branch} to its remote. Reason {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void Push(GitRepository repository, GitRemote remote, GitTag tag, GitHostProfile? credentials = null)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(remote, nameof(remote));
            Ensure.Any.IsNotNull(tag, nameof(tag));

            WaitForLock();

            try
            {
                using (var repo = new Repository(repository.Path))
                {
                    var actualRemote = repo.Network.Remotes[remote.Name] ?? throw TeamExceptionFactory.RemoteNotFoundException(remote.Name);
                    var options = new PushOptions
                    {
                        CredentialsProvider = credentials != null ? credentials.CreateCredentialsHandler() : null
                    };

                    // A refspec with only a source, such as refs/tags/v1.0, updates the ref with
                    // the same name on the remote.
                    repo.Network.Push(actualRemote, tag.CanonicalName, options);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to push to remote " + remote.Name + ". " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public string ReadFileContent(GitRepository repository, string commitId, string filePath)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.String.IsNotNullOrEmpty(commitId, nameof(commitId));
            Ensure.String.IsNotNullOrEmpty(filePath, nameof(filePath));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    var commit = repo.Lookup<Commit>(commitId);
                    // The commit's indexer resolves a path relative to the repository root. A
                    // missing entry raises the file-not-found-in-commit exception.
                    var found = commit[filePath] ?? throw TeamExceptionFactory.FileNotFoundInCommit(commitId, filePath);

                    // The entry is cast to Blob, so filePath must name a file, not a directory.
                    return ((Blob)found.Target).GetContentText();
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw TeamExceptionFactory.NewVersionControlException("Failed to open " + filePath + ".", exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void RemoveFile(GitRepository repository, string filePath)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.String.IsNotNullOrEmpty(filePath, nameof(filePath));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Passing true deletes the file from disk and stages its removal, ready for
                    // the next commit.
                    Commands.Remove(repo, filePath, true);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to remove file '" + filePath + "'. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public void RemoveBranch(GitRepository repository, GitBranch branch)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(branch, nameof(branch));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Only the local ref is deleted. Deleting a branch on a remote goes through
                    // RemoveRemoteBranch.
                    repo.Branches.Remove(branch.FriendlyName);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to delete branch '{branch}'. Reason: {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public void RemoveRemote(GitRepository repository, GitRemote remote)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(remote, nameof(remote));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    repo.Network.Remotes.Remove(remote.Name);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to remove the remote {remote}. Reason: {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void RemoveRemoteBranch(GitRepository repository, GitBranch branch, GitHostProfile? authorization = null)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(branch, nameof(branch));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // The model's RemoteName decides which remote receives the delete.
                    var actualRemote = branch.RemoteName;
                    var actualBranch = branch.FriendlyName.ParseBranchName();

                    var remote = repo.Network.Remotes[actualRemote] ?? throw TeamExceptionFactory.RemoteNotFoundException(actualRemote);
                    var options = new PushOptions { CredentialsProvider = authorization != null ? authorization.CreateCredentialsHandler() : null };
                    // An empty source in the refspec deletes the destination ref on the remote.
                    // For example, branch feature gives :refs/heads/feature.
                    repo.Network.Push(remote, ":refs/heads/" + actualBranch, options);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to delete branch '{branch}'. Reason: {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void RemoveTag(GitRepository repository, GitTag tag)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(tag, nameof(tag));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Deletes only the local tag. The remote overload below deletes it on a
                    // remote.
                    repo.Tags.Remove(tag.FriendlyName);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to delete {tag} locally. Reason: {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void RemoveTag(GitRepository repository, GitRemote remote, GitTag tag, GitHostProfile? credentials = null)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(remote, nameof(remote));
            Ensure.Any.IsNotNull(tag, nameof(tag));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    var actualRemote = repo.Network.Remotes[remote.Name] ?? throw TeamExceptionFactory.RemoteNotFoundException(remote.Name);
                    var options = new PushOptions
                    {
                        CredentialsProvider = credentials != null ? credentials.CreateCredentialsHandler() : null
                    };

                    // An empty source deletes the tag ref on the remote, as in :refs/tags/v1.0.
                    // The local tag is left in place.
                    repo.Network.Push(actualRemote, ":refs/tags/" + tag.FriendlyName, options);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to delete the {tag.FriendlyName} from {remote.Name}. {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public GitBranch RenameBranch(GitRepository repository, GitBranch branch, string newName)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(branch, nameof(branch));
            Ensure.String.IsNotNullOrEmpty(newName, nameof(newName));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // The branch is found by its current friendly name, and the returned model
                    // reflects the new name.
                    return repo.Branches.Rename(branch.FriendlyName, newName).FromLibGit(repository);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to rename branch {branch}. Reason: {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public GitRemote RenameRemote(GitRepository repository, string oldName, string newName)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.String.IsNotNullOrEmpty(oldName, nameof(oldName));
            Ensure.String.IsNotNullOrEmpty(newName, nameof(newName));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // The library returns the renamed remote, which is converted against the
                    // repository model.
                    var remote = repo.Network.Remotes.Rename(oldName, newName);
                    return remote.FromLibGit(repository);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to rename the remote {oldName} to {newName}. Reason: {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <inheritdoc />
        public void Reset(GitRepository repository, ResetMode resetMode)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                // The repository is opened directly, so a failure to open is caught below as a
                // LibGit2SharpException.
                using (var repo = new Repository(repository.Path))
                {
                    var headCommit = repo.Head.Tip;
                    // The target is always the current HEAD commit, so only the mode decides what
                    // changes: a soft reset changes nothing, a mixed reset unstages, and a hard
                    // reset also discards edits to tracked files.
                    repo.Reset(resetMode.ToGit(), headCommit);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to reset HEAD. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public IList<FileStatusEntry> RetrieveStatus(GitRepository repository)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                using (var repo = new Repository(repository.Path))
                {
                    // Unaltered files are included and untracked folders are listed file by file,
                    // so the result covers unchanged files too, not only changed ones.
                    var statusOptions = new StatusOptions
                    {
                        IncludeUntracked = true,
                        IncludeUnaltered = true,
                        RecurseUntrackedDirs = true
                    };

                    return repo.RetrieveStatus(statusOptions).Select(x => x.FromLibGit()).ToList();
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to retrieve repository status. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public GitCommit Revert(GitRepository repository, GitProfile profile, GitBranch branch)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(profile, nameof(profile));
            Ensure.Any.IsNotNull(branch, nameof(branch));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Reverts the tip commit of the given branch. The revert commit is made on
                    // whatever HEAD currently is, which is that branch only if it is checked out.
                    var branchTipSha = repo.Branches[branch.FriendlyName]?.Tip.Sha ?? throw TeamExceptionFactory.BranchNotFoundException(branch);
                    var commit = repo.Lookup<Commit>(branchTipSha) ?? throw TeamExceptionFactory.CommitNotFoundException(branchTipSha);
                    // This signature comes from the profile's ToGitSignature extension.
                    var signature = profile.ToGitSignature();

                    var result = repo.Revert(commit, signature);
                    // The library's revert commit is converted into the application's commit
                    // model.
                    return result.Commit.FromLibGit();
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to revert branmch {branch}. Reason: {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public GitCommit? Revert(GitRepository repository, GitProfile profile, GitCommit commit)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(profile, nameof(profile));
            Ensure.Any.IsNotNull(commit, nameof(commit));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    var commitId = commit.Id;
                    var libGitCommit = repo.Lookup<Commit>(commitId) ?? throw TeamExceptionFactory.CommitNotFoundException(commitId);
                    var signature = profile.ToGitSignature();
                    var options = new RevertOptions();

                    var result = repo.Revert(libGitCommit, signature, options);
                    // Null when the revert produced no commit, such as when it stopped on
                    // conflicts.
                    return result.Commit?.FromLibGit();
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to revert commit " + commit.Id.GetShortCommitId() + ". Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public GitBranch SetUpstreamBranch(GitRepository repository, GitRemote remote, GitBranch branch, string remoteBranchName)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(branch, nameof(branch));
            Ensure.Any.IsNotNull(remote, nameof(remote));
            Ensure.String.IsNotNullOrEmpty(remoteBranchName, nameof(remoteBranchName));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    var actualRemote = repo.Network.Remotes[remote.Name] ?? throw TeamExceptionFactory.RemoteNotFoundException(remote);
                    var actualBranch = repo.Branches[branch.FriendlyName] ?? throw TeamExceptionFactory.BranchNotFoundException(branch);
                    // Writes the branch's remote and merge configuration. For example, remote
                    // origin with remoteBranchName feature makes the branch track
                    // refs/heads/feature on origin, which Push and Pull then use.
                    var updatedBranch = repo.Branches.Update(actualBranch,
                                                             x => x.Remote = actualRemote.Name,
                                                             x => x.UpstreamBranch = "refs/heads/" + remoteBranchName);

                    return updatedBranch.FromLibGit(repository);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to set upstream branch. Reason: {exc.Message}");
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void Stage(GitRepository repository, string filePath)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.String.IsNotNullOrEmpty(filePath, nameof(filePath));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Stages the single path, which may be a new, modified or deleted file.
                    Commands.Stage(repo, filePath);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to stage {filePath}. Reason: {exc.Message}", exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void Stage(GitRepository repository, IEnumerable<string> files)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            EnsureArg.IsNotNull(files, nameof(files));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Stages every path in the sequence in one call, under one lock and one
                    // repository open.
                    Commands.Stage(repo, files);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to stage files. Reason: {exc.Message}", exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void StageAll(GitRepository repository)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // The * pattern matches every path, so all changes in the working tree are
                    // staged.
                    Commands.Stage(repo, @"*");
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to stage files. Reason: {exc.Message}", exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void Unstage(GitRepository repository, string path)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.String.IsNotNullOrEmpty(path, nameof(path));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Resets the path's index entry to match HEAD. The file in the working tree is
                    // left as it is.
                    Commands.Unstage(repo, path);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to stage {path}. {exc.Message}", exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void Unstage(GitRepository repository, ICollection<string> files)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            EnsureArg.IsNotNull(files, nameof(files));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Unstages every listed path in one call.
                    Commands.Unstage(repo, files);
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to unstage files. {exc.Message}", exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void UnstageAll(GitRepository repository)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // The * pattern matches every path, so the whole index is reset to HEAD while
                    // working-tree edits stay.
                    Commands.Unstage(repo, @"*");
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException($"Failed to unstage files. Reason: {exc.Message}", exc);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void UpdateRemote(GitRepository repository, GitRemote remote, Uri newUri)
        {
            Ensure.Any.IsNotNull(repository, nameof(repository));
            Ensure.Any.IsNotNull(remote);

            WaitForLock();

            try
            {
                using (var repo = CreateRepository(repository.Path))
                {
                    // Sets both the fetch URL and the push URL to the same value, so any
                    // separately configured push URL is replaced.
                    repo.Network.Remotes.Update(remote.Name, updater =>
                    {
                        updater.Url = newUri.AbsoluteUri;
                        updater.PushUrl = newUri.AbsoluteUri;
                    });
                }
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to update the remote. Reason: " + exc.Message);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void Dispose()
        {
            // Waits for any in-flight locked operation to finish before disposing. Once
            // _isDisposed is set, the lock helpers skip the semaphore, so nothing touches the
            // disposed object.
            WaitForLock();

            _isDisposed = true;
            _semaphore.Dispose();
        }

        public static Signature CreateSignatureFromProfile(GitProfile profile)
        {
            Ensure.Any.IsNotNull(profile, nameof(profile));

            // The timestamp is the local time at the call. Name and Email are passed to the
            // Signature constructor as they are.
            return new Signature(profile.Name, profile.Email, DateTimeOffset.Now);
        }

        private static Repository CreateRepository(string path)
        {
            try
            {
                // Only LibGit2SharpException is translated; the message gains the path, and the
                // original isn't attached as the inner exception.
                return new Repository(path);
            }
            catch (LibGit2SharpException exc)
            {
                throw new VersionControlException("Failed to load repository at '" + path + "'. Reason: " + exc.Message);
            }
        }

        private string GetMergeMessage(Repository repo)
        {
            // The first choice is the first line of MERGE_MSG in the git directory. The rest of
            // that file is ignored.
            string mergeMessagePath = repo.Info.Path + @"\MERGE_MSG";
            if (_fileService.FileExists(mergeMessagePath))
            {
                return _fileService.ReadFirstLine(mergeMessagePath);
            }

            string mergeHeadPath = repo.Info.Path + @"\MERGE_HEAD";
            if (_fileService.FileExists(mergeHeadPath))
            {
                var mergeHead = _fileService.ReadFirstLine(mergeHeadPath);
                if (mergeHead.IsNotNullOrEmpty())
                {
                    // The second choice names the branch whose tip is the merged commit. For
                    // example, MERGE_HEAD holding the tip of feature gives "Merge branch:
                    // feature".
                    var mergeBranch = repo.Branches.FirstOrDefault(
                        x => x.Tip.Sha.Equals(mergeHead, StringComparison.OrdinalIgnoreCase));

                    if (mergeBranch != null)
                    {
                        return "Merge branch: " + mergeBranch.FriendlyName;
                    }
                }
            }

            // This fallback is used when neither file exists, MERGE_HEAD is empty, or no branch
            // tip matches it.
            return "Resolving merge conflict.";
        }

        private static string GetTrackingBranchName(string remoteBranchName)
        {
            // Strips everything up to and including the first slash. For example, origin/pr-66
            // gives pr-66, origin/feature/login gives feature/login, and a name with no slash
            // comes back unchanged.
            var firstSlash = remoteBranchName.IndexOf('/');
            if (firstSlash != -1)
            {
                return remoteBranchName.Substring(firstSlash + 1);
            }

            return remoteBranchName;
        }

        private void ReleaseLock()
        {
            if (!_isDisposed)
            {
                // Skipped once disposed, so operations never release a semaphore that Dispose has
                // already disposed.
                _semaphore?.Release();
            }
        }

        private void ThrowIfCloneDestinationIsInvalid(string path)
        {
            // A missing directory passes and is left for the clone to create. Only an existing
            // directory that isn't empty is refused.
            if (_fileService.DirectoryExists(path) && !_fileService.IsDirectoryEmpty(path))
            {
                throw new VersionControlException("The folder '" + path + "' exists and is not empty.");
            }
        }

        private void WaitForLock()
        {
            if (!_isDisposed)
            {
                // Blocks the calling thread, with no timeout or cancellation, until the lock is
                // free.
                _semaphore.Wait();
            }
        }
    }
}
