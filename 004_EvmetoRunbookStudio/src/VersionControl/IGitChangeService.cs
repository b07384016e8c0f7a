using DynamicData.Kernel;
using Evmeto.RunbookStudio.Models.Team;
using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Provides an interface for interacting with local file changes.
    /// </summary>
    public interface IGitChangeService : IDisposable
    {
        /// <summary>
        /// Gets the number of conflicted items in the working directory.
        /// </summary>
        int ConflictedCount { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has been fully merged into HEAD.
        /// </summary>
        bool IsFullyMerged { get; }

        /// <summary>
        /// Gets the number of staged items in the repository.
        /// </summary>
        int StagedCount { get; }

        /// <summary>
        /// Gets the number of unstaged items in the working directory.
        /// </summary>
        int UnstagedCount { get; }

        /// <summary>
        /// Creates a new commit in the active remote repository.
        /// </summary>
        /// <param name="commitMessage">The commit message.</param>
        /// <param name="isAmending">A value indicating whether the current commit is being amended.</param>
        void Commit(string commitMessage, bool isAmending = false);

        /// <summary>
        /// Commits the result of a merge, and marks the pre-merge head as a parent commit.
        /// </summary>
        void CommitMerge();

        /// <summary>
        /// Connects using the fluent builder.
        /// </summary>
        /// <param name="predicate">The optional predicate.</param>
        IObservable<DynamicData.IChangeSet<FileStatusEntry, string>> Connect(System.Func<FileStatusEntry, bool> predicate = null);

        /// <summary>
        /// Removes all changed files, whether staged or unstaged, by bringing the contents of the working tree in line with the index file.
        /// </summary>
        void DiscardAllChanges();

        /// <summary>
        /// Discard changes to a single file, by bringing the contents in the working tree in line with the index file.
        /// </summary>
        void DiscardChanges(string filePath);

        /// <summary>
        /// Gets the last committed changeset.
        /// </summary>
        Optional<GitCommit> GetLastCommit();

        /// <summary>
        /// Hard reset all files back to the committed origin.
        /// </summary>
        void HardReset();

        /// <summary>
        /// Determines whether the specified file path is currently tracked.
        /// </summary>
        /// <param name="filePath">The file path to test.</param>
        bool IsTracked(string filePath);

        /// <summary>
        /// Stage the specified file for committing.
        /// </summary>
        /// <param name="path">The file path to stage.</param>
        void Stage(string path);

        /// <summary>
        /// Stages the unstaged files for committing.
        /// </summary>
        /// <param name="files">The unstaged files to stage.</param>
        void Stage(ICollection<string> files);

        /// <summary>
        /// Stage all changes for committing.
        /// </summary>
        void StageAll();

        /// <summary>
        /// Unstage the specified file changes.
        /// </summary>
        /// <param name="path">The path of the file to unstage.</param>
        void Unstage(string path);


        /// <summary>
        /// Unstages the items specified in the list.
        /// </summary>
        /// <param name="files">The list of files to unstage.</param>
        void Unstage(ICollection<string> files);

        /// <summary>
        /// Unstage all unstaged changes.
        /// </summary>
        void UnstageAll();
    }
}
