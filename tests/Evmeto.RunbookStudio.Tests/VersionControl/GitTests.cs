/*
 * Tests TeamService's version-control operations on real repositories created with LibGit2Sharp in
 * fresh temporary folders. Covered are creating a repository through the dialog, reopening it at
 * the next start, cloning, editing and committing, branches, merges, tags, stashes, remotes, and
 * deleting a remote branch. Create builds the service with a default author profile set as
 * ActiveProfile, which the commits use. NewRepository creates, opens and commits one runbook, and
 * the "Get-Process" content and "Initial Commit" message it leaves are what later assertions
 * compare against. Because the branch, tag, stash, remote and change lists are refreshed in the
 * background, the tests wait for them with Wait.Until, and CheckoutWhenListed waits before it
 * switches branches.
 */
using System.IO;
using System.Reactive.Linq;
using DynamicData;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.VersionControl.Core;
using Splat;
using Xunit;
using static Evmeto.RunbookStudio.Tests.Wait;

namespace Evmeto.RunbookStudio.Tests.VersionControl;

/// <summary>
/// The version-control jobs through the team service as the bootstrapper builds it, on local
/// repositories in temporary folders. The branch, tag, stash and change lists are refreshed by
/// the services once a second, so the tests wait for them.
/// </summary>
public class GitTests
{
    [Fact]
    public async Task Repositories_InitWithGitIgnore_CloseReopenAtNextStart_AndCloneFromALocalPath()
    {
        var (team, options) = Create();
        var destination = Directory.CreateTempSubdirectory().FullName;
        // This message service records errors instead of showing them. The empty-errors assertion
        // below then proves the dialog reported nothing.
        var messages = new NoWindows();

        var dialog = new InitGitRepositoryViewModel(new DialogService(new WindowManager(), new ViewModelFactory(Locator.Current)),
                                                    new FileService(), messages, team)
        {
            Destination = destination,
            RepositoryName = "Ops",
            IncludeGitIgnore = true,
            IncludeReadme = true,
        };
        // FullPath is not filled at once when Destination and RepositoryName are set, so the test
        // waits for it before saving. Otherwise SaveAndClose could run without a target path.
        await Until(() => dialog.FullPath != string.Empty);
        await dialog.SaveAndClose.Execute();

        var path = Path.Combine(destination, "Ops");
        Assert.Empty(messages.Errors);
        Assert.True(dialog.DialogResult);
        Assert.Equal(path, team.ActiveRepository.Path);
        Assert.Equal("Initial Commit", team.Changes.GetLastCommit().Value.Message.Trim());
        // The .gitignore in the first commit must match the template file copied next to the test
        // binaries.
        Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Runbook.gitignore")),
                     team.ReadFileContent(team.ListCommits().Single(), ".gitignore"));
        Assert.Contains("README.md", team.GetChangesForCommit(team.ListCommits().Single()).Select(x => x.Path));

        // The service as built at the next start reopens the saved repository from its list.
        var next = new TeamService(new FileService(), options, new MainDbContextFactory());
        await next.InitializeAsync();
        Assert.Equal(path, next.ActiveRepository.Path);

        next.CloseRepository();
        Assert.Null(next.ActiveRepository);
        Assert.Equal(string.Empty, options.ActiveTeamRepository);

        // A clone needs a sign-in for the source's host.
        team.SetGitAuthentication(new GitHostProfile { ProfileName = "Local", HostDomain = "localhost" });
        var clone = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Ops");
        await team.CloneRepository(new Uri("file://localhost" + path), clone);
        team.OpenRepository(clone);

        // Both the created repository and the clone must be in the repository list. Both sides are
        // ordered, so the order of listing does not matter.
        Assert.Equal(new[] { path, clone }.Order(), team.Repository.AllRepositories.Keys.Order());
        Assert.Equal("Initial Commit", team.Changes.GetLastCommit().Value.Message.Trim());
        Assert.True(File.Exists(Path.Combine(clone, "README.md")));
    }

    [Fact]
    public async Task Branches_RenameToANameWithASlashAndADot_IsAccepted()
    {
        var (team, _) = Create();
        NewRepository(team);
        team.Branches.CreateBranch("fix");
        // A new branch appears in the list only after the next refresh, so the indexer is polled
        // until it returns it.
        await Until(() => team.Branches["fix"] != null);
        var messages = new NoWindows();

        // The new name contains both a slash and a dot. The dialog's validation must accept it,
        // and the list must then show the new name and drop "fix".
        var dialog = new RenameGitBranchViewModel(team.Branches["fix"], messages, team.Branches) { NewName = "release/1.2" };
        await dialog.SaveAndClose.Execute();

        Assert.Empty(messages.Errors);
        // The joined validation errors become the failure message if the result is not valid.
        Assert.True(dialog.ValidationResult.IsValid, string.Join(" ", dialog.ValidationResult.Errors));
        Assert.Equal("release/1.2", dialog.Branch.FriendlyName);
        await Until(() => team.Branches["release/1.2"] != null && team.Branches["fix"] == null);
    }

    [Fact]
    public async Task WorkingTree_ListsChanges_CommitsThem_AndDiscardsAnEdit()
    {
        var (team, _) = Create();
        var path = NewRepository(team);
        var runbook = Path.Combine(path, "Restart.ps1");
        // The observable cache keeps the file list up to date until it is disposed at the end of
        // the test. The first wait checks that the new runbook appears there.
        using var files = team.Files.Connect().AsObservableCache();
        File.WriteAllText(runbook, "Get-Process");

        // Both the file list and the unstaged count lag behind the write, so both are waited for
        // before staging.
        await Until(() => files.Lookup(runbook).HasValue && team.Changes.UnstagedCount == 1);
        team.Changes.StageAll();
        team.Changes.Commit("Add cleanup");
        await Until(() => team.Changes.UnstagedCount == 0 && team.Changes.StagedCount == 0);

        Assert.Equal("Add cleanup", team.Changes.GetLastCommit().Value.Message.Trim());
        Assert.True(team.Changes.IsTracked(runbook));

        File.WriteAllText(runbook, "Stop-Process");
        await Until(() => team.Changes.UnstagedCount == 1);
        // DiscardChanges restores the committed content immediately, as the next line reads the
        // file without waiting. Only the change count needs a wait.
        team.Changes.DiscardChanges(runbook);

        Assert.Equal("Get-Process", File.ReadAllText(runbook));
        await Until(() => team.Changes.UnstagedCount == 0);
    }

    [Fact]
    public async Task Branches_NewCheckoutMerge_TagStashPop_AndHistory()
    {
        var (team, _) = Create();
        var path = NewRepository(team);
        var runbook = Path.Combine(path, "Cleanup.ps1");
        // Head stays null until the first branch refresh, so the name of the starting branch is
        // read only after it appears.
        await Until(() => team.Branches.Head != null);
        var main = team.Branches.Head!.FriendlyName;

        var feature = team.Branches.Checkout(team.Branches.CreateBranch("feature"));
        Assert.True(feature.IsHead);
        File.WriteAllText(runbook, "Stop-Process");
        team.Changes.StageAll();
        team.Changes.Commit("Stop instead");

        await CheckoutWhenListed(team, main);
        Assert.Equal("Get-Process", File.ReadAllText(runbook));
        // FastForward is expected because the starting branch has no commits of its own since
        // "feature" was created from it.
        Assert.Equal(GitMergeStatus.FastForward, team.Merge(feature));
        Assert.Equal("Stop-Process", File.ReadAllText(runbook));
        // ListCommits returns the newest commit first.
        Assert.Equal(new[] { "Stop instead", "Initial Commit" }, team.ListCommits().Select(x => x.Message.Trim()));

        team.Tags.CreateTag("v1.0", "HEAD");
        // The tag is looked up as "V1.0", so tag keys match regardless of case.
        await Until(() => team.Tags.Lookup("V1.0").HasValue);

        File.WriteAllText(runbook, "Restart-Service");
        // Creating the stash puts the last committed content back into the working file.
        team.Stashes.Create("half done");
        Assert.Equal("Stop-Process", File.ReadAllText(runbook));
        await Until(() => team.Stashes.ItemCount == 1);

        // Index 0 is the only stash, and popping it restores the stashed edit and empties the
        // list.
        team.Stashes.Pop(team.Stashes.Lookup(0).Value);
        Assert.Equal("Restart-Service", File.ReadAllText(runbook));
        await Until(() => team.Stashes.ItemCount == 0);
    }

    [Fact]
    public async Task LocalEdits_BlockACheckoutAndAStashPopThatWouldOverwriteThem()
    {
        var (team, _) = Create();
        var path = NewRepository(team);
        var runbook = Path.Combine(path, "Cleanup.ps1");
        await Until(() => team.Branches.Head != null);
        var main = team.Branches.Head!.FriendlyName;

        team.Branches.Checkout(team.Branches.CreateBranch("feature"));
        File.WriteAllText(runbook, "Stop-Process");
        team.Changes.StageAll();
        team.Changes.Commit("Stop instead");
        await CheckoutWhenListed(team, main);
        // The branch list is awaited until "feature" no longer shows as head. The lookup in the
        // refused checkout then returns the current entry.
        await Until(() => team.Branches["feature"] is { IsHead: false });

        File.WriteAllText(runbook, "Restart-Service");
        // The local edit conflicts with the other branch's version of the runbook. The checkout
        // throws VersionControlException and leaves the edit in place.
        Assert.Throws<VersionControlException>(() => team.Branches.Checkout(team.Branches["feature"]));
        Assert.Equal("Restart-Service", File.ReadAllText(runbook));

        team.Stashes.Create();
        await Until(() => team.Stashes.ItemCount == 1);
        File.WriteAllText(runbook, "Remove-Item");
        // A pop onto an uncommitted edit of the same file throws a RunbookStudioException or a
        // subtype of it, and the file keeps the newer edit.
        Assert.ThrowsAny<RunbookStudioException>(() => team.Stashes.Pop(0));
        Assert.Equal("Remove-Item", File.ReadAllText(runbook));

        // The refused stash is kept.
        team.Changes.DiscardAllChanges();
        // Popping succeeds once the working tree is clean, which shows the refused stash was not
        // dropped.
        team.Stashes.Pop(0);
        Assert.Equal("Restart-Service", File.ReadAllText(runbook));
    }

    [Fact]
    public async Task Merge_OfARunbookAddedOnBothBranches_GivesAConflictWithBothVersions()
    {
        var (team, _) = Create();
        var path = NewRepository(team);
        var runbook = Path.Combine(path, "Backup.ps1");
        await Until(() => team.Branches.Head != null);
        var main = team.Branches.Head!.FriendlyName;

        var feature = team.Branches.Checkout(team.Branches.CreateBranch("feature"));
        File.WriteAllText(runbook, "Copy-Item");
        team.Changes.StageAll();
        team.Changes.Commit("Add backup");

        await CheckoutWhenListed(team, main);
        File.WriteAllText(runbook, "Move-Item");
        team.Changes.StageAll();
        team.Changes.Commit("Add another backup");
        // Both branches added Backup.ps1 with different content, so the merge reports Conflicts.
        Assert.Equal(GitMergeStatus.Conflicts, team.Merge(feature));

        var conflict = team.GetConflict("Backup.ps1");
        Assert.NotNull(conflict);
        // Ours is the checked-out branch's blob, "Move-Item". Theirs is the merged branch's blob,
        // "Copy-Item".
        Assert.Equal("Move-Item", team.GetBlobContentText(conflict.Ours!.Id));
        Assert.Equal("Copy-Item", team.GetBlobContentText(conflict.Theirs!.Id));
    }

    [Fact]
    public async Task Remotes_InTheShortSshForm_AreListed()
    {
        var (team, _) = Create();
        var path = NewRepository(team);
        // The remote is added directly through LibGit2Sharp. The using block disposes that handle
        // before the service's refresh reads the repository.
        using (var repo = new LibGit2Sharp.Repository(path))
        {
            // The remote URL is in the scp-like form with no scheme. Listing it must still yield a
            // URL whose host is example.com.
            repo.Network.Remotes.Add("origin", "git@example.com:ops/runbooks.git");
        }

        await Until(() => team.Remotes.Lookup("origin").HasValue);
        Assert.Equal("example.com", team.Remotes.Lookup("origin").Value.Url!.Host);
    }

    [Fact]
    public async Task RemoteBranch_WithASlashInItsName_IsDeletedFromTheRemote()
    {
        var (team, _) = Create();
        var path = NewRepository(team);
        // A bare repository in a temporary folder serves as the remote that the branch is pushed
        // to and deleted from.
        var remote = LibGit2Sharp.Repository.Init(Directory.CreateTempSubdirectory().FullName, isBare: true);
        using (var repo = new LibGit2Sharp.Repository(path))
        {
            // The refspec pushes the current commit to a branch whose name contains a slash. The
            // fetch that follows creates the remote-tracking branch "origin/ops/cleanup" in the
            // local repository.
            repo.Network.Push(repo.Network.Remotes.Add("origin", remote), "HEAD:refs/heads/ops/cleanup");
            LibGit2Sharp.Commands.Fetch(repo, "origin", [], null, null);
        }
        await Until(() => team.Branches["origin/ops/cleanup"] != null);

        // Deleting the remote-tracking branch must delete the branch on the remote itself. This is
        // checked in the bare repository opened below.
        team.Branches.Delete(team.Branches["origin/ops/cleanup"]);

        using var bare = new LibGit2Sharp.Repository(remote);
        Assert.Null(bare.Branches["ops/cleanup"]);
    }

    /// <summary>
    /// The team service as the bootstrapper builds it, with a default author profile.
    /// </summary>
    private static (TeamService, UserOptions) Create()
    {
        AppData.Use();
        var options = new UserOptions();
        var team = new TeamService(new FileService(), options, new MainDbContextFactory());
        // Commits need an author, so the default profile is saved and also set as the active
        // profile.
        var profile = new GitProfile(GitProfile.DefaultProfileName, "Ann Operator", "ann@example.com");
        team.Profiles.AddOrUpdate(profile);
        team.ActiveProfile = profile;
        return (team, options);
    }

    /// <summary>
    /// A new open repository with one committed runbook.
    /// </summary>
    private static string NewRepository(TeamService team)
    {
        // Each call gets its own new temporary folder, so tests do not share repositories.
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Ops");
        // InitRepository only creates the repository. OpenRepository makes it the active one that
        // Changes, Branches and the other lists work on.
        team.InitRepository(path);
        team.OpenRepository(path);
        File.WriteAllText(Path.Combine(path, "Cleanup.ps1"), "Get-Process");
        team.Changes.StageAll();
        team.Changes.Commit("Initial Commit");
        return path;
    }

    /// <summary>
    /// Checks out a branch as the branch list shows it, once the list shows the last checkout.
    /// </summary>
    private static async Task CheckoutWhenListed(TeamService team, string branch)
    {
        // The pattern also fails on null, so the wait lasts until the branch is listed and not
        // marked as head. The checkout below then gets the current entry, not one from before the
        // last checkout.
        await Until(() => team.Branches[branch] is { IsHead: false });
        team.Branches.Checkout(team.Branches[branch]);
    }

    /// <summary>
    /// The message service without the windows and the cursor, which need Windows: it answers
    /// Yes and records the errors.
    /// </summary>
    internal sealed class NoWindows : IMessageService
    {
        /// <summary>
        /// Every error shown is recorded here as text, so tests can assert that there are none.
        /// </summary>
        public List<string> Errors { get; } = [];
        public string StatusMessage => string.Empty;
        public IDisposable ShowBusyCursor() => System.Reactive.Disposables.Disposable.Empty;
        public void ShowError(string message) => Errors.Add(message);
        public void ShowError(Exception exception) => Errors.Add(exception.Message);
        public void ShowError(IEnumerable<FluentResults.IError> errors) => Errors.AddRange(errors.Select(x => x.Message));
        public void ShowErrorsIfAny(FluentResults.Result result) => ShowError(result.Errors);
        public void ShowErrorsIfAny<T>(FluentResults.Result<T> result) => ShowError(result.Errors);
        /// <summary>
        /// Confirmations are answered Yes, so flows that ask before acting go ahead.
        /// </summary>
        public System.Windows.MessageBoxResult ShowYesOrNo(string message) => System.Windows.MessageBoxResult.Yes;
        public System.Windows.MessageBoxResult ShowYesNoCancel(string message) => System.Windows.MessageBoxResult.Yes;
        public void ShowStatusMessage(string message) { }
        /// <summary>
        /// Members the tested flows are not expected to call throw NotSupportedException, which
        /// makes an unexpected call fail the test.
        /// </summary>
        public void ShowInfo(string message) => throw new NotSupportedException();
        public void ShowWarning(string message) => throw new NotSupportedException();
        public void ActivateActiveRepositoryPane() => throw new NotSupportedException();
        public Helpers.IBusyStatus ActivateBusyOverlay(string statusMessage) => throw new NotSupportedException();
        public void ActivateFileChangesViewPane() => throw new NotSupportedException();
        public void ActivateMergeConflictsPane() => throw new NotSupportedException();
        public void ActivateTaskScreen(ViewModels.IRunbookStudioScreen designer) => throw new NotSupportedException();
        public void CopyTextToClipboard(string text) => throw new NotSupportedException();
        public void SendEmail(string address, string subject, string body) => throw new NotSupportedException();
        public void ShowBrowser(Uri uri) => throw new NotSupportedException();
        public Task<TResult> ShowBusyCursor<TResult>(Task<TResult> task) => task;
        public Task<TResult> ShowBusyCursor<TResult>(Func<Task<TResult>> func) => func();
        public void RefreshTaskScreen() => throw new NotSupportedException();
    }
}
