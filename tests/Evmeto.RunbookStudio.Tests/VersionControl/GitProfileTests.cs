/*
 * Tests that Git identity profiles saved through TeamService persist in the main database, and
 * that an Azure DevOps sign-in with a personal access token saves the host credentials and fills
 * the clone dialog's repository list. Each test checks persistence by building a fresh TeamService
 * over the same database and reading the result back. The Azure DevOps tests share the static
 * DevOpsServerStore and Splat's global Locator, so each of them calls Wire first to clear the
 * store and register the services before seeding the store. The view models then reach the team
 * service through the factory and the Locator, not through the test.
 */
using System.Reactive.Linq;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.VersionControl.Core;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.VisualStudio.Services.WebApi;
using Splat;
using Xunit;
using DevOpsProfile = Microsoft.VisualStudio.Services.Profile.Profile;
using DevOpsRepository = Microsoft.TeamFoundation.SourceControl.WebApi.GitRepository;

namespace Evmeto.RunbookStudio.Tests.VersionControl;

/// <summary>
/// Git identity profiles in the main database, and the sign-in to Azure DevOps (the in-process
/// server stand-in) with the listing of the organization's repositories for the clone dialog.
/// </summary>
public class GitProfileTests
{
    private static readonly Uri Organization = new("https://dev.azure.com/contoso");

    [Fact]
    public async Task Profiles_AddUpdateDelete_KeptInTheDatabase_AndTheDefaultStaysUndeletable()
    {
        AppData.Use();
        var team = new TeamService(new FileService(), new UserOptions(), new MainDbContextFactory());
        var added = new List<GitProfile>();
        // The watch is keyed on "Work", so adding the default profile adds nothing to the list.
        // Both the add and the later update of "Work" append the same instance, which is why the
        // assertion expects it twice.
        using var watch = team.Profiles.Watch("Work").Subscribe(x => added.Add(x.Current));

        var standard = new GitProfile(GitProfile.DefaultProfileName, "Ann Operator", "ann@example.com");
        var work = new GitProfile("Work", "Ann Operator", "ann@contoso.com");
        team.Profiles.AddOrUpdate(standard);
        team.Profiles.AddOrUpdate(work);
        // Mutating the instance and passing it to AddOrUpdate again is the update. It produces the
        // second notification from the watch.
        work.Email = "ann.operator@contoso.com";
        team.Profiles.AddOrUpdate(work);

        // The shell selects a new profile once its watch sees it.
        Assert.Equal(new[] { work, work }, added);

        // The service as built at the next start reads the profiles back and picks the default.
        var next = new TeamService(new FileService(), new UserOptions(), new MainDbContextFactory());
        // InitializeAsync is what picks ActiveProfile. The profiles themselves are already
        // readable without it, as the uninitialized service at the end of the test shows.
        await next.InitializeAsync();
        // The lookup uses "work" although the profile was saved as "Work", so the reloaded cache
        // matches keys regardless of case.
        Assert.Equal("ann.operator@contoso.com", next.Profiles.Lookup("work").Value.Email);
        Assert.Equal(GitProfile.DefaultProfileName, next.ActiveProfile.ProfileName);

        var defaultProfileViewModel = new GitProfileViewModel(next.ActiveProfile, next);
        var other = new GitProfileViewModel(next.Profiles.Lookup("Work").Value, next);
        // FirstAsync reads the current CanExecute value. The default profile's Delete must be
        // disabled, and any other profile's must be enabled.
        Assert.False(await defaultProfileViewModel.Delete.CanExecute.FirstAsync());
        Assert.True(await other.Delete.CanExecute.FirstAsync());

        // Removing from the cache of one service must delete the row. The next fresh service is
        // expected to list only the default profile.
        next.Profiles.Remove(other.Profile);
        var last = new TeamService(new FileService(), new UserOptions(), new MainDbContextFactory());
        Assert.Equal(new[] { GitProfile.DefaultProfileName }, last.Profiles.Current.Select(x => x.ProfileName));
    }

    [Fact]
    public async Task AzureDevOps_SignIn_SavesTheHostProfile_AndTheCloneDialogListsTheRepositories()
    {
        // Wire resets the server store and the Locator registrations, so profiles and repositories
        // from earlier tests are not visible here.
        var team = Wire(out var factory);
        // The profile is reachable only with token "pat-1". Its avatar bytes come back
        // Base64-encoded in the saved credentials, so [1, 2, 3] is expected as "AQID".
        DevOpsServerStore.AddProfile(Organization, "pat-1", new DevOpsProfile
        {
            DisplayName = "Ann Operator",
            EmailAddress = "ann@contoso.com",
            Avatar = new Microsoft.VisualStudio.Services.Profile.Avatar { Value = [1, 2, 3] },
        });
        // A Private project visibility is what the clone list reports as IsPrivate = true.
        DevOpsServerStore.AddRepository(Organization, new DevOpsRepository
        {
            Name = "Runbooks",
            RemoteUrl = "https://contoso@dev.azure.com/contoso/Ops/_git/Runbooks",
            ProjectReference = new TeamProjectReference { Name = "Ops", Visibility = ProjectVisibility.Private },
        });

        // The factory returns a general host-profile view model. For Azure DevOps it is the
        // advanced one, which carries the host domain and token fields.
        var signIn = (AdvancedGitAuthenticationViewModel)factory.CreateGitHostProfileViewModel(GitProvider.AzureDevOps);
        signIn.HostDomain = Organization.AbsoluteUri;
        signIn.PersonalAccessToken = "pat-1".ConvertToSecureString();
        // Execute returns an observable, and awaiting it waits for the command to finish before
        // the connection state is read.
        await signIn.Connect.Execute();

        Assert.True(signIn.IsConnected);
        Assert.Equal("Ann Operator", signIn.UserName);
        // GetCredentials returns an optional value, and Value is read only because a successful
        // Connect must have saved it.
        var saved = team.GetCredentials(GitProvider.AzureDevOps).Value;
        Assert.Equal(("pat-1", "ann@contoso.com", Convert.ToBase64String([1, 2, 3])),
                     (saved.PersonalAccessToken, saved.Email, saved.Avatar));

        using var clone = factory.CloneRepositoryViewModel();
        var azure = (CloneFromAzureViewModel)clone.CloneOptions.Single(x => x.Name == "Azure DevOps").ViewModel;
        // The repository list fills asynchronously after the dialog is built. The loop polls up to
        // 50 times at 100 ms, about 5 s, and does not assert itself. If the list is still empty,
        // Assert.Single below fails.
        for (var i = 0; i < 50 && !azure.Repositories.Any(); i++)
        {
            await Task.Delay(100);
        }

        var repository = Assert.Single(azure.Repositories);
        Assert.Equal(("Runbooks", "Ops", true), (repository.Name, repository.ProjectName, repository.IsPrivate));
        // The HTTPS URI keeps the user part of the repository's RemoteUrl unchanged.
        Assert.Equal(new Uri("https://contoso@dev.azure.com/contoso/Ops/_git/Runbooks"), repository.HttpsUri);

        // After a sign-out the token is gone, so the host domain alone is refused.
        await signIn.Disconnect.Execute();
        // The host domain is set again after Disconnect, so the only rule left to fail is the
        // missing token.
        signIn.HostDomain = Organization.AbsoluteUri;
        var result = await signIn.ValidateAllProperties();
        // Exactly one validation message is expected, which shows that the host domain itself
        // passes.
        Assert.Equal(["You must specify a valid Personal Access Token."], result.Errors.Select(x => x.ErrorMessage));
    }

    [Fact]
    public async Task AzureDevOps_RefusesAnUnknownToken_AndSavesNothing()
    {
        var team = Wire(out _);
        // Only "pat-1" is registered, so the profile's token below matches nothing on the server.
        DevOpsServerStore.AddProfile(Organization, "pat-1", new DevOpsProfile { Avatar = new() { Value = [1] } });
        var profile = GitProvider.AzureDevOps.CreateDefaultProfile();
        profile.HostDomain = Organization.AbsoluteUri;
        profile.PersonalAccessToken = "guessed";

        // A refused token surfaces as VersionControlException. The next two checks show that no
        // credentials are saved and that listing repositories then also fails.
        await Assert.ThrowsAsync<VersionControlException>(() => team.AuthenticateProvider(GitProvider.AzureDevOps, profile));
        Assert.False(team.GetCredentials(GitProvider.AzureDevOps).HasValue);
        await Assert.ThrowsAsync<VersionControlException>(() => team.GetRemoteRepositories(GitProvider.AzureDevOps));
    }

    [Fact]
    public async Task AzureDevOps_SignIn_OfAProfileWithoutAnAvatar_Connects()
    {
        var team = Wire(out var factory);
        // The profile has no Avatar set. Connecting must still succeed, and the saved avatar is
        // not checked.
        DevOpsServerStore.AddProfile(Organization, "pat-1", new DevOpsProfile { DisplayName = "Ann Operator", EmailAddress = "ann@contoso.com" });

        var signIn = (AdvancedGitAuthenticationViewModel)factory.CreateGitHostProfileViewModel(GitProvider.AzureDevOps);
        signIn.HostDomain = Organization.AbsoluteUri;
        signIn.PersonalAccessToken = "pat-1".ConvertToSecureString();
        await signIn.Connect.Execute();

        Assert.True(signIn.IsConnected);
        Assert.Equal("Ann Operator", signIn.UserName);
        var saved = team.GetCredentials(GitProvider.AzureDevOps).Value;
        Assert.Equal(("pat-1", "ann@contoso.com"), (saved.PersonalAccessToken, saved.Email));
    }

    /// <summary>
    /// The team, file, dialog and message services registered as the bootstrapper does, with a
    /// message service that needs no window, and an empty Azure DevOps server.
    /// </summary>
    private static TeamService Wire(out ViewModelFactory factory)
    {
        AppData.Use();
        // The store is static, so clearing it keeps seeded profiles and repositories from leaking
        // between tests.
        DevOpsServerStore.Clear();
        var team = new TeamService(new FileService(), new UserOptions(), new MainDbContextFactory());
        // The factory takes the Locator itself, so registrations made after this line are also the
        // ones it resolves from. RegisterConstant on a type already registered makes the newest
        // registration the one that is resolved.
        factory = new ViewModelFactory(Locator.Current);
        Locator.CurrentMutable.RegisterConstant<ITeamService>(team);
        Locator.CurrentMutable.RegisterConstant<IFileService>(new FileService());
        // This message service throws on ShowError. Any error reported during sign-in therefore
        // fails the test with its message, instead of waiting on a window.
        Locator.CurrentMutable.RegisterConstant<IMessageService>(new NoWindows());
        Locator.CurrentMutable.RegisterConstant<IDialogService>(new DialogService(new WindowManager(), factory));
        return team;
    }

    /// <summary>
    /// The three ShowError overloads turn errors into exceptions, and the busy-cursor overloads
    /// pass their work through. The other members throw NotSupportedException, so any call the
    /// tests do not expect fails at once.
    /// </summary>
    private sealed class NoWindows : IMessageService
    {
        public string StatusMessage => string.Empty;
        public IDisposable ShowBusyCursor() => System.Reactive.Disposables.Disposable.Empty;
        public void ShowError(string message) => throw new InvalidOperationException(message);
        public void ShowError(Exception exception) => throw exception;
        public void ShowError(IEnumerable<FluentResults.IError> errors) => throw new InvalidOperationException(errors.First().Message);
        public void ShowErrorsIfAny(FluentResults.Result result) => throw new NotSupportedException();
        public void ShowErrorsIfAny<T>(FluentResults.Result<T> result) => throw new NotSupportedException();
        public System.Windows.MessageBoxResult ShowYesOrNo(string message) => throw new NotSupportedException();
        public System.Windows.MessageBoxResult ShowYesNoCancel(string message) => throw new NotSupportedException();
        public void ShowStatusMessage(string message) { }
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
        /// <summary>
        /// The function is invoked directly, so the awaited work still runs without a cursor.
        /// </summary>
        public Task<TResult> ShowBusyCursor<TResult>(Func<Task<TResult>> func) => func();
        public void RefreshTaskScreen() => throw new NotSupportedException();
    }
}
