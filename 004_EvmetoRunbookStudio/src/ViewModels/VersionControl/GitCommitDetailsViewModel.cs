/*
 * Builds a read-only snapshot of one commit for a details view: its short id, author, formatted
 * timestamp, message body, and list of changed files as GitChangeEntryViewModel items. Every value
 * is computed once in the constructor, so nothing updates if the commit or repository changes
 * afterwards. The per-kind counts are all derived from the same change list that backs Changes.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.VersionControl;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public sealed class GitCommitDetailsViewModel : ReactiveObject
{
    public GitCommitDetailsViewModel(
        GitCommit commit,
        ITeamService teamService,
        IViewModelFactory viewModelFactory)
    {
        EnsureThat.Ensure.Any.IsNotNull(commit);
        EnsureThat.Ensure.Any.IsNotNull(teamService);
        EnsureThat.Ensure.Any.IsNotNull(viewModelFactory);

        var allChanges = new ObservableCollection<GitChangeEntryViewModel>(
            teamService.GetChangesForCommit(commit)
                .Select(changeEntry => viewModelFactory.GitChangeEntryViewModel(commit, changeEntry)));

        // This takes the first seven characters of the id, so Id must be at least seven characters
        // long or Substring throws.
        CommitId = commit.Id.Substring(0, 7);
        CommittedBy = commit.CommittedBy;
        CommitterEmail = commit.CommitterEmail;
        // The invariant culture keeps month names and the AM/PM marker in English, whatever the
        // user's locale.
        CommitedOn = commit.CommittedOn.ToString("MMM d, yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
        Message = FormatMessage(commit.Message);
        ShortMessage = commit.ShortMessage;
        Changes = new ReadOnlyObservableCollection<GitChangeEntryViewModel>(allChanges);
        ChangeCount = allChanges.Count;
        // Deleted entries are reported as RemovedCount; entries of any kind other than the four
        // checked here appear only in ChangeCount.
        AddedCount = allChanges.Count(x => x.ChangeStatus == GitChangeKind.Added);
        ModifiedCount = allChanges.Count(x => x.ChangeStatus == GitChangeKind.Modified);
        RenamedCount = allChanges.Count(x => x.ChangeStatus == GitChangeKind.Renamed);
        RemovedCount = allChanges.Count(x => x.ChangeStatus == GitChangeKind.Deleted);
    }

    public int AddedCount { get; }

    public int ChangeCount { get; }

    public ReadOnlyObservableCollection<GitChangeEntryViewModel> Changes { get; }

    public string CommitedOn { get; }

    public string CommitId { get; }

    public string CommittedBy { get; }

    public string CommitterEmail { get; }

    public string Message { get; }

    public int ModifiedCount { get; }

    public int RemovedCount { get; }

    public int RenamedCount { get; }

    public string ShortMessage { get; }

    /// <summary>
    /// Drops the first line and trims the rest. For "Fix x\n\nDetails\n", ReadLine consumes "Fix x"
    /// and ReadToEnd returns "\nDetails\n", which trims to "Details". A one-line message yields an
    /// empty string.
    /// </summary>
    private static string FormatMessage(string message)
    {
        using var reader = new StringReader(message);

        reader.ReadLine();
        return reader.ReadToEnd().Trim();
    }
}
