using System.Net;
using System.Net.Http;
using System.Text;
using Azure;
using Azure.Core;
using Azure.Core.Pipeline;
using Azure.ResourceManager;
using Azure.ResourceManager.Automation;
using Azure.ResourceManager.Resources;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using Microsoft.EntityFrameworkCore;
using Splat;
using AccountContent = Azure.ResourceManager.Automation.Models.AutomationAccountCreateOrUpdateContent;

namespace Evmeto.RunbookStudio.Tests.Cloud;

/// <summary>Shared setup of the Cloud tests: a signed-in account in the automation stand-in.</summary>
internal static class ConnectedAccount
{
    /// <summary>
    /// An automation account in the stand-in, its subscription and account rows saved as the
    /// synchronizer saves them, and the connected state AzureService makes after sign-in.
    /// </summary>
    internal static async Task<(ConnectedState State, AutomationAccount Account, AutomationAccountResource Cloud, AutomationDbContextFactory Database)> ConnectAsync(ArmClient? arm = null)
    {
        AppData.Use();
        var database = new AutomationDbContextFactory();
        arm ??= new ArmClient(new NoTokenCredential());

        var subscriptionId = Guid.NewGuid().ToString();
        var cloud = (await arm.GetResourceGroupResource(ResourceGroupResource.CreateResourceIdentifier(subscriptionId, "rg1"))
            .GetAutomationAccounts()
            .CreateOrUpdateAsync(WaitUntil.Completed, "acct1", new AccountContent { Location = AzureLocation.WestEurope })).Value;

        var subscription = new Subscription(subscriptionId, "Production") { TenantId = Guid.NewGuid(), ResourceId = $"/subscriptions/{subscriptionId}" };
        var account = cloud.Data.CreateEntity();
        account.Subscription = subscription;
        using (var context = database.CreateDbContext())
        {
            context.Accounts.Add(account);
            context.SaveChanges();
        }

        return (new ConnectedState(arm, database), account, cloud, database);
    }

    /// <summary>
    /// Uploads a new runbook's draft as the runbook editor does, and reads it back as the editor's
    /// next upload finds it.
    /// </summary>
    internal static async Task<AutomationRunbook> UploadRunbookAsync(ConnectedState state, AutomationDbContextFactory database, AutomationAccount account, string name, string draft)
    {
        await state.UploadDraftAsync(new AutomationRunbook(name)
        {
            AccountId = account.Id,
            ResourceId = $"{account.ResourceId}/runbooks/{name}",
            Location = account.Location,
            RunbookType = AutomationRunbookType.PowerShell,
            Draft = new AutomationRunbookDraft { Content = draft },
        });

        using var context = database.CreateDbContext();
        return context.Runbooks.AsNoTracking().Single(r => r.Name == name);
    }

    /// <summary>The services a dialog of the program is given, as the bootstrapper makes them.</summary>
    internal static (IMessageService Messages, IDialogService Dialogs, IViewModelFactory Views) DialogServices()
    {
        var views = new ViewModelFactory(Locator.Current);
        return (new MessageService(Locator.Current), new DialogService(new WindowManager(), views), views);
    }

    /// <summary>
    /// An ARM client whose requests Resource Manager answers from memory with <paramref name="json"/>,
    /// e.g. the subscription list; the automation stand-in sends none.
    /// </summary>
    internal static ArmClient AnsweredFromMemory(Func<string> json) =>
        new(new AnyTokenCredential(), null, new ArmClientOptions { Transport = new HttpClientTransport(new HttpClient(new JsonAnswer(json))) });

    private sealed class JsonAnswer(Func<string> json) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json(), Encoding.UTF8, "application/json") });
    }

    private sealed class AnyTokenCredential : TokenCredential
    {
        public override AccessToken GetToken(TokenRequestContext requestContext, CancellationToken cancellationToken) =>
            new("none", DateTimeOffset.MaxValue);

        public override ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext, CancellationToken cancellationToken) =>
            new(GetToken(requestContext, cancellationToken));
    }

    /// <summary>The stand-in sends no requests, so it never asks for a token.</summary>
    private sealed class NoTokenCredential : TokenCredential
    {
        public override AccessToken GetToken(TokenRequestContext requestContext, CancellationToken cancellationToken) =>
            throw new InvalidOperationException("No token is asked for here.");

        public override ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext, CancellationToken cancellationToken) =>
            throw new InvalidOperationException("No token is asked for here.");
    }
}
