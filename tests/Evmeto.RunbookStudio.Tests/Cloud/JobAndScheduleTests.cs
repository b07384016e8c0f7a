/*
 * Drives jobs, test jobs and schedules through ConnectedState and through the view models of their
 * windows and dialogs, each built with the services that DialogServices makes. A job needs a
 * published runbook, as the never-published test shows, so the job tests publish after the upload.
 * Test jobs work on the draft row, read from a new database context. The dialog tests build
 * AzureService and the schedule services by hand and take the resource registry that AppData.Use
 * registered, and each test checks the result in Azure or in the local database.
 */
using System.Reactive.Linq;
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Automation.Models;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Microsoft.EntityFrameworkCore;
using Splat;
using Xunit;
using RunbookDraft = Evmeto.RunbookStudio.Models.Automation.AutomationRunbookDraft;

using static Evmeto.RunbookStudio.Tests.Cloud.ConnectedAccount;

namespace Evmeto.RunbookStudio.Tests.Cloud;

public class JobAndScheduleTests
{
    [Fact]
    public async Task Job_IsStartedOnAPublishedRunbook_MonitoredAndStopped()
    {
        var (state, account, cloud, database) = await ConnectAsync();
        var runbook = await UploadRunbookAsync(state, database, account, "Cleanup", "param($Target) Write-Output $Target");
        // A job runs the published content, so the runbook is published before the job is started.
        Assert.True((await state.PublishAsync(runbook)).IsSuccess);

        // The parameter given at start must come back on the job that the call returns.
        var job = (await state.StartRunbookJobAsync(runbook, "Azure", new Dictionary<string, string> { ["Target"] = "db01" })).Value;
        Assert.Equal("db01", job.Parameters["Target"]);
        var cloudJob = (await cloud.GetAutomationJobs().GetAsync(job.JobName)).Value;
        // An output record is put on the Azure job directly, so that Refresh has a stream to read.
        AutomationServiceStore.AddJobStream(cloudJob, AutomationJobStreamType.Output, "db01");

        using var service = new RunbookJobService(job, state.CreateJobClient(runbook.Account, job));
        // Refresh reads the job and its streams, which fills RunbookName and OutputStreams.
        await service.Refresh();
        Assert.Equal("Cleanup", service.RunbookName);
        Assert.Equal("db01", service.OutputStreams.Items.Single().StreamText);

        await service.StopJob();
        await service.Refresh();
        // The status is checked on both sides: in the service after a second Refresh, and on the
        // Azure job itself.
        Assert.Equal(JobStatus.Stopped, service.RunbookJob!.Status);
        Assert.Equal(AutomationJobStatus.Stopped, (await cloudJob.GetAsync()).Value.Data.Status);
    }

    [Fact]
    public async Task JobWindow_StopsAJobInProgress()
    {
        var (state, account, cloud, database) = await ConnectAsync();
        var runbook = await UploadRunbookAsync(state, database, account, "Cleanup", "Write-Output 'job'");
        Assert.True((await state.PublishAsync(runbook)).IsSuccess);
        var job = (await state.StartRunbookJobAsync(runbook, "Azure", new Dictionary<string, string>())).Value;
        // The stand-in runs no job, so it stays queued; suspended in the portal, it is in progress
        // and can be stopped like a running one.
        var cloudJob = (await cloud.GetAutomationJobs().GetAsync(job.JobName)).Value;
        await cloudJob.SuspendAsync();

        var (messages, _, views) = DialogServices();
        using var service = new RunbookJobService(job, state.CreateJobClient(runbook.Account, job));
        using var window = new AutomationJobViewModel(runbook, job, service, messages, views);
        // FirstAsync takes the command's current CanExecute value, which must be true for a
        // suspended job.
        Assert.True(await window.Stop.CanExecute.FirstAsync());
        await window.Stop.Execute();

        Assert.Equal(AutomationJobStatus.Stopped, (await cloudJob.GetAsync()).Value.Data.Status);
    }

    [Fact]
    public async Task TestWindow_New_StartsATest()
    {
        var (state, account, cloud, database) = await ConnectAsync();
        var runbook = await UploadRunbookAsync(state, database, account, "Cleanup", "Write-Output 'test'");
        using var context = database.CreateDbContext();
        // The test window works on the draft row, read here as the window's caller would give it.
        var draft = context.RunbookDrafts.First(rd => rd.RunbookId == runbook.Id);

        var (messages, dialogs, views) = DialogServices();
        using var window = new AutomationTestJobViewModel(draft, new AutomationTestJobService(draft, database, state.CreateTestJobClient(runbook)), dialogs, messages, views);
        Assert.True(await window.StartJob.CanExecute.FirstAsync());
        await window.StartJob.Execute();

        var cloudRunbook = (await cloud.GetAutomationRunbooks().GetAsync("Cleanup")).Value;
        // The start must have made a test job on the Azure runbook.
        Assert.NotNull((await cloudRunbook.GetTestJobAsync()).Value);
    }

    [Fact]
    public async Task JobScheduleDialog_OfARunbookWithoutJobSchedules_OffersTheAccountsSchedules()
    {
        var (state, account, _, database) = await ConnectAsync();
        var runbook = await UploadRunbookAsync(state, database, account, "Cleanup", "Write-Output 'nightly'");
        var schedule = account.NewSchedule("Nightly");
        schedule.Frequency = ScheduleFrequency.Day;
        schedule.Interval = 1;
        schedule.IsEnabled = true;
        // The account now has a schedule, but the runbook has no job schedule yet.
        await state.CreateAsync(schedule);

        var (messages, _, _) = DialogServices();
        // The registry that AppData.Use registered, shared by AzureService and both schedule
        // services.
        var registry = Locator.Current.GetService<IAzureResourceRegistry>()!;
        var azure = new AzureService(database, registry, messages, new TenantService(new FileService(), messages, new MainDbContextFactory(), database), new UserOptions());
        using var dialog = new AddOrUpdateJobScheduleViewModel(runbook, new AutomationJobScheduleService(database, registry, azure),
                                                               new AutomationScheduleService(database, registry, azure), messages);

        // With no job schedules on the runbook, the dialog still lists the account's schedules.
        Assert.Equal("Nightly", dialog.Schedules.Single().Name);
    }

    [Fact]
    public async Task Job_OnARunbookNeverPublished_GivesAFailedResult()
    {
        var (state, account, _, database) = await ConnectAsync();
        var runbook = await UploadRunbookAsync(state, database, account, "Cleanup", "Write-Output 'draft'");

        // The runbook is uploaded but never published, so starting a job must fail and name it.
        var result = await state.StartRunbookJobAsync(runbook, "Azure", new Dictionary<string, string>());

        Assert.True(result.IsFailed);
        Assert.Contains(runbook.ResourceId, result.Errors.Single().Message);
    }

    [Fact]
    public async Task Schedule_IsCreatedDisabledEnabledAndDeleted()
    {
        var (state, account, cloud, database) = await ConnectAsync();
        var schedules = cloud.GetAutomationSchedules();
        var schedule = account.NewSchedule("Nightly");
        schedule.IsEnabled = true;
        schedule.Frequency = ScheduleFrequency.Day;
        schedule.Interval = 1;
        // The first run is set a day in the future.
        schedule.StartOn = DateTimeOffset.UtcNow.AddDays(1);
        schedule = await state.CreateOrUpdateAsync(schedule);
        Assert.Equal(AutomationScheduleFrequency.Day, (await schedules.GetAsync("Nightly")).Value.Data.Frequency);

        // UpdateAsync takes the resource id and an object holding only the properties to change;
        // the local row must follow the change.
        Assert.True((await state.UpdateAsync(schedule.ResourceId, new { IsEnabled = false })).IsSuccess);
        Assert.False((await schedules.GetAsync("Nightly")).Value.Data.IsEnabled);
        using (var context = database.CreateDbContext())
        {
            Assert.False(context.Schedules.Single().IsEnabled);
        }

        Assert.True((await state.UpdateAsync(schedule.ResourceId, new { IsEnabled = true })).IsSuccess);
        Assert.True((await schedules.GetAsync("Nightly")).Value.Data.IsEnabled);

        // Deleting must empty both the Azure collection and the local table.
        Assert.True((await state.DeleteAsync(schedule)).IsSuccess);
        Assert.Empty(await schedules.GetAllAsync().ToListAsync());
        using (var context = database.CreateDbContext())
        {
            Assert.Empty(context.Schedules);
        }
    }

    [Fact]
    public void TestParameters_WithAWindowsFolderAsAStringDefault_StartFromThatFolder()
    {
        // The default is written as a PowerShell single-quoted literal.
        var draft = new RunbookDraft { Parameters = [new RunbookParameterDefinition("Folder") { TypeName = "System.String", DefaultValue = @"'C:\Scripts\'" }] };

        var (messages, _, _) = DialogServices();
        // No earlier values are given, so the dialog's starting value comes from the parameter's
        // default.
        using var dialog = new TestJobParametersViewModel(draft, messages, new Dictionary<string, string>());

        // The dialog drops the quotes and keeps both backslashes, the one before the closing quote
        // too.
        Assert.Equal(@"C:\Scripts\", dialog.GetValueOrDefault("Folder"));
    }

    [Fact]
    public async Task ScheduleDialog_MadeOneTimeAfterChoosingWeekDays_SavesNoWeekDays()
    {
        var (_, account, _, database) = await ConnectAsync();
        // The dialog's save shows a busy cursor, which needs Windows.
        var messages = new VersionControl.GitTests.NoWindows();
        var registry = Locator.Current.GetService<IAzureResourceRegistry>()!;
        var azure = new AzureService(database, registry, messages, new TenantService(new FileService(), messages, new MainDbContextFactory(), database), new UserOptions());
        using var dialog = new AddAutomationScheduleViewModel(account, new AutomationScheduleService(database, registry, azure), messages) { ScheduleName = "Once" };

        // Weekly with Monday is picked first and recurrence is turned off afterwards, so the
        // dialog still holds the Monday choice when it saves.
        dialog.IsRecurring = true;
        dialog.Frequency = ScheduleFrequency.Week;
        dialog.WeeklySchedule.Monday = true;
        dialog.IsRecurring = false;
        await dialog.SaveAndClose.Execute();

        // No error may be reported and the dialog must close with a true result before the saved
        // row is checked.
        Assert.Empty(messages.Errors);
        Assert.True(dialog.DialogResult);
        using var context = database.CreateDbContext();
        var schedule = context.Schedules.Single();
        Assert.Equal(ScheduleFrequency.OneTime, schedule.Frequency);
        // A one-time schedule must be saved without the week days chosen earlier.
        Assert.Empty(schedule.WeekDays);
    }
}
