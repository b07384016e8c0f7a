/*
 * Runs ConnectedState, the connected state that AzureService makes after sign-in, against the
 * automation service behind the ArmClient. Each test gets a fresh account from ConnectAsync,
 * drives ConnectedState or a service built on it, and then checks both sides: the Azure resource
 * read back through the ArmClient resources, and the local row read through a new database
 * context. A fresh context per check makes the assertion see what was saved, not entities still
 * tracked by the context that wrote them. The two tenant-sync tests instead answer Resource
 * Manager's subscription list from a JSON string and run TenantClient over it.
 */
using Azure;
using Azure.ResourceManager.Automation;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Microsoft.EntityFrameworkCore;
using Xunit;
using RunbookPatch = Azure.ResourceManager.Automation.Models.AutomationRunbookPatch;
using VariablePatch = Azure.ResourceManager.Automation.Models.AutomationVariablePatch;

using static Evmeto.RunbookStudio.Tests.Cloud.ConnectedAccount;

namespace Evmeto.RunbookStudio.Tests.Cloud;

public class ConnectedStateTests
{
    [Fact]
    public async Task Runbook_IsCreatedRedraftedPublishedAndReadBack()
    {
        var (state, account, cloud, database) = await ConnectAsync();

        // The first upload creates the runbook. UploadRunbookAsync returns the saved row, so the
        // second upload below works on an existing runbook and replaces its draft.
        var runbook = await UploadRunbookAsync(state, database, account, "Cleanup", "Write-Output 'first'");
        runbook.Draft = new AutomationRunbookDraft { Content = "Write-Output 'second'" };
        await state.UploadDraftAsync(runbook);

        // Reads the service, not the database, to prove that the second draft reached Azure.
        var cloudRunbook = (await cloud.GetAutomationRunbooks().GetAsync("Cleanup")).Value;
        Assert.Equal("Write-Output 'second'", (await cloudRunbook.GetContentRunbookDraftAsync()).Value);

        // Publishing turns the uploaded draft into the published content, which GetContentAsync
        // reads.
        Assert.True((await state.PublishAsync(runbook)).IsSuccess);
        Assert.Equal("Write-Output 'second'", (await cloudRunbook.GetContentAsync()).Value);

        // This change is made only on the Azure side, so the description can reach the local row
        // only through DownloadAsync.
        await cloudRunbook.UpdateAsync(new RunbookPatch { Description = "Changed in the portal" });
        Assert.True((await state.DownloadAsync(runbook)).IsSuccess);

        using var context = database.CreateDbContext();
        // Content and Draft are navigations, so EF Core leaves them null unless they are included.
        var local = context.Runbooks.Include(r => r.Content).Include(r => r.Draft).Single();
        Assert.Equal(AutomationRunbookState.Published, local.State);
        Assert.Equal("Changed in the portal", local.Description);
        // After publish and download, the published content and the draft are the same text.
        Assert.Equal("Write-Output 'second'", local.Content!.Content);
        Assert.Equal("Write-Output 'second'", local.Draft!.Content);
    }

    [Fact]
    public async Task Variable_IsCreatedUpdatedAndDeleted()
    {
        var (state, account, cloud, database) = await ConnectAsync();
        var variables = cloud.GetAutomationVariables();

        var variable = account.CreateVariable("Region");
        // The value is kept in its serialized form, quotes included, and the test compares it that
        // way on both sides.
        variable.Value = "\"west\"";
        // The entity that CreateOrUpdateAsync returns is the one the next call changes, so that
        // second call is an update of the same variable.
        variable = await state.CreateOrUpdateAsync(variable);
        Assert.Equal("\"west\"", (await variables.GetAsync("Region")).Value.Data.Value);

        variable.Value = "\"north\"";
        await state.CreateOrUpdateAsync(variable);
        Assert.Equal("\"north\"", (await variables.GetAsync("Region")).Value.Data.Value);
        using (var context = database.CreateDbContext())
        {
            Assert.Equal("\"north\"", context.Variables.Single().Value);
        }

        // A successful delete must empty both the Azure collection and the local table.
        Assert.True((await state.DeleteAsync(variable)).IsSuccess);
        Assert.Empty(await variables.GetAllAsync().ToListAsync());
        using (var context = database.CreateDbContext())
        {
            Assert.Empty(context.Variables);
        }
    }

    [Fact]
    public async Task TestJob_IsStartedAndStopped_AndItsStatusReadBack()
    {
        var (state, account, _, database) = await ConnectAsync();
        var runbook = await UploadRunbookAsync(state, database, account, "Cleanup", "Write-Output 'test'");
        using var context = database.CreateDbContext();
        // The test-job service works on the draft row, not on the runbook, so the draft is read
        // from the database.
        var draft = context.RunbookDrafts.First(rd => rd.RunbookId == runbook.Id);

        using var service = new AutomationTestJobService(draft, database, state.CreateTestJobClient(runbook));
        // The parameter given at start must come back on the service's TestJob.
        await service.StartTestJobAsync(new Dictionary<string, string> { ["Target"] = "db01" }, "Azure");
        Assert.Equal("db01", service.TestJob.Parameters["Target"]);

        Assert.True((await service.StopTestJobAsync()).IsSuccess);
        // GetLastTestJob reads the status back after the stop, not the state the service held
        // before it.
        Assert.Equal(JobStatus.Stopped, (await service.GetLastTestJob()).Value.Status);
    }

    [Fact]
    public async Task Webhook_IsCreatedWithTheGeneratedUri()
    {
        var (state, account, cloud, database) = await ConnectAsync();
        var runbook = await UploadRunbookAsync(state, database, account, "Cleanup", "Write-Output 'hook'");

        // The URI is generated for the account before the webhook exists and is handed to the new
        // webhook, so the local row must keep exactly that string.
        var uri = await state.GenerateUriWebhookAsync(account);
        var webhook = runbook.NewWebhook("OnAlert", uri!.ToString());
        // A webhook is given an expiry a year ahead, enabled and set to run in Azure before it is
        // saved.
        webhook.ExpiresOn = DateTimeOffset.UtcNow.AddYears(1);
        webhook.IsEnabled = true;
        webhook.RunOn = "Azure";
        await state.CreateOrUpdateAsync(webhook);

        Assert.Equal("Cleanup", (await cloud.GetAutomationWebhooks().GetAsync("OnAlert")).Value.Data.RunbookName);
        using var context = database.CreateDbContext();
        var local = context.Webhooks.Single();
        Assert.Equal(uri.ToString(), local.Uri);
        Assert.Equal(runbook.Id, local.RunbookId);
    }

    [Fact]
    public async Task JobSchedule_IsUpdated()
    {
        var (state, account, cloud, database) = await ConnectAsync();
        var runbook = await UploadRunbookAsync(state, database, account, "Cleanup", "param($Mode) Write-Output $Mode");
        var schedule = account.NewSchedule("Nightly");
        schedule.Frequency = ScheduleFrequency.Day;
        schedule.Interval = 1;
        schedule.IsEnabled = true;
        // The schedule is saved first because the job schedule links the runbook to an existing
        // schedule.
        schedule = await state.CreateAsync(schedule);

        // The job schedule id is chosen here and reused by the edited entity, so both calls
        // address the same Azure job schedule.
        var jobScheduleId = Guid.NewGuid();
        var created = runbook.NewJobSchedule(schedule, jobScheduleId);
        created.RunOn = "Azure";
        created.Parameters["Mode"] = "full";
        created = await state.CreateOrUpdateAsync(created);

        // A new entity with the same job schedule id and the saved local Id stands for an edit of
        // the existing row; the Single below proves that no second row was added.
        var edited = runbook.NewJobSchedule(schedule, jobScheduleId);
        edited.Id = created.Id;
        edited.RunOn = "Azure";
        edited.Parameters["Mode"] = "quick";
        await state.CreateOrUpdateAsync(edited);

        var remote = (await cloud.GetAutomationJobSchedules().GetAsync(jobScheduleId)).Value.Data;
        Assert.Equal("quick", remote.Parameters["Mode"]);
        using var context = database.CreateDbContext();
        var local = context.JobSchedules.Single();
        Assert.Equal("quick", local.Parameters["Mode"]);
        Assert.Equal(schedule.Id, local.ScheduleId);
    }

    [Fact]
    public async Task Subscription_RenamedAndDisabledInAzure_IsUpdatedByTheTenantSync()
    {
        // Empty until the JSON is built, which needs the subscription ids that ConnectAsync
        // generates; the lambda reads the variable when each request is answered.
        var subscriptions = string.Empty;
        var arm = AnsweredFromMemory(() => subscriptions);
        var (_, account, _, database) = await ConnectAsync(arm);
        var subscription = account.Subscription!;
        var managingTenantId = Guid.NewGuid();
        // One subscription under its own tenant, renamed, disabled and managed by one more tenant,
        // in the shape of Resource Manager's subscription list.
        subscriptions = $$"""{"value":[{"id":"{{subscription.ResourceId}}","subscriptionId":"{{subscription.SubscriptionId}}","tenantId":"{{subscription.TenantId}}","displayName":"Production (EU)","state":"Disabled","managedByTenants":[{"tenantId":"{{managingTenantId}}"}]}]}""";

        using (var context = database.CreateDbContext())
        {
            var tenant = new Tenant("Contoso") { TenantId = subscription.TenantId };
            Assert.True((await new TenantClient(context, arm.GetSubscriptions(), tenant).SynchronizeAsync()).IsSuccess);
        }

        using var check = database.CreateDbContext();
        var local = check.Subscriptions.Single();
        Assert.Equal("Production (EU)", local.Name);
        Assert.Equal(SubscriptionState.Disabled, local.State);
        // IsDisabled follows from the Disabled state read from Azure.
        Assert.True(local.IsDisabled);
        Assert.Contains(managingTenantId, local.ManagedByTenants);
    }

    [Fact]
    public async Task Subscription_ManagedFromAnotherTenant_StaysOneRowOverTwoTenantSyncs()
    {
        var subscriptions = string.Empty;
        var arm = AnsweredFromMemory(() => subscriptions);
        var (_, account, _, database) = await ConnectAsync(arm);
        var subscription = account.Subscription!;
        // Here the subscription's own tenant is a new id, and the tenant being synchronized
        // appears only in managedByTenants.
        subscriptions = $$"""{"value":[{"id":"{{subscription.ResourceId}}","subscriptionId":"{{subscription.SubscriptionId}}","tenantId":"{{Guid.NewGuid()}}","displayName":"Production (EU)","state":"Enabled","managedByTenants":[{"tenantId":"{{subscription.TenantId}}"}]}]}""";

        // The second pass, with a new context, must find the row the first pass left instead of
        // adding another; Single below fails on a duplicate.
        for (var pass = 0; pass < 2; pass++)
        {
            using var context = database.CreateDbContext();
            var tenant = new Tenant("Contoso") { TenantId = subscription.TenantId };
            Assert.True((await new TenantClient(context, arm.GetSubscriptions(), tenant).SynchronizeAsync()).IsSuccess);
        }

        using var check = database.CreateDbContext();
        Assert.Equal("Production (EU)", check.Subscriptions.Single().Name);
    }

    [Fact]
    public async Task Download_OfAVariable_KeepsTheCloudValue()
    {
        var (state, account, cloud, database) = await ConnectAsync();
        var variable = account.CreateVariable("Region");
        variable.Value = "\"west\"";
        variable = await state.CreateAsync(variable);
        // The value is changed only in Azure, so only DownloadAsync can bring it to the local row.
        await (await cloud.GetAutomationVariables().GetAsync("Region")).Value.UpdateAsync(new VariablePatch { Value = "\"east\"" });

        Assert.True((await state.DownloadAsync(variable)).IsSuccess);

        using var context = database.CreateDbContext();
        Assert.Equal("\"east\"", context.Variables.Single().Value);
    }

    [Fact]
    public async Task Delete_OfARunbookGoneFromTheCloud_GivesAFailedResult()
    {
        var (state, account, cloud, database) = await ConnectAsync();
        var runbook = await UploadRunbookAsync(state, database, account, "Cleanup", "Write-Output 'gone'");
        // The runbook is removed from Azure behind the program's back, while its local row stays.
        await (await cloud.GetAutomationRunbooks().GetAsync("Cleanup")).Value.DeleteAsync(WaitUntil.Completed);

        var result = await state.DeleteAsync(runbook);

        Assert.True(result.IsFailed);
        // Single also checks that exactly one error is reported, and that it names the runbook's
        // resource id.
        Assert.Contains(runbook.ResourceId, result.Errors.Single().Message);
    }
}
