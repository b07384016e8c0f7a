/*
 * Runs create, update, delete, download, publish and job operations on Azure Automation resources
 * through per-type clients built on a shared ArmClient. Each database-backed operation opens its
 * own context from the factory, hands it to the client made for that call, and disposes it when
 * the method returns. CreateClient finds the owning account in that context and picks a client by
 * the entity's runtime type. The account's ARM resource is rebuilt from its ResourceId whenever a
 * client is made, so no client or context outlives a call. The Result-returning methods turn some
 * or all exceptions into failed results, while the generic create and update methods let
 * exceptions reach the caller.
 */
using Azure;
using Azure.Core;
using Azure.ResourceManager;
using Azure.ResourceManager.Automation;

using Microsoft.EntityFrameworkCore;

using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Models.Automation;


using static EnsureThat.Ensure;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.Shared.Extensions;
using FluentResults;

namespace Evmeto.RunbookStudio.Services;

public sealed class ConnectedState : IAzureConnectionState
{
    /// <summary>
    /// Both dependencies are required; EnsureThat's IsNotNull throws ArgumentNullException for null
    /// and otherwise returns the value being stored.
    /// </summary>
    public ConnectedState(ArmClient armClient, IDbContextFactory<AutomationDbContext> dbContextFactory)
    {
        _dbContextFactory = Any.IsNotNull( dbContextFactory, nameof( dbContextFactory ) );

        _armClient = Any.IsNotNull( armClient, nameof( armClient ) );
    }

    /// <summary>
    /// Any exception becomes a failed Result whose message names the entity's ResourceId, with the
    /// exception attached as the cause. This includes an account row missing from the database,
    /// since CreateClient's First throws.
    /// </summary>
    public async Task<Result> DeleteAsync(AutomationEntity entity, CancellationToken cancellationToken = default)
    {
        Any.IsNotNull( entity, nameof(entity) );

        try
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
            // The client is built against this context, so the context has to stay open until the
            // awaited delete finishes; await using disposes it only then.
            var client = CreateClient(dbContext, entity);

            await client.DeleteAsync(entity);
            return Result.Ok();
        }
        catch (Exception ex)
        {
            return new Error( $"Failed to delete {entity.ResourceId}. Details: {ex.Message}" )
                         .CausedBy( ex );
        }
    }

    /// <summary>
    /// Exceptions are not caught here. A malformed ResourceId fails in ResourceIdentifier.Parse,
    /// and a local row of a different entity type makes the TEntity cast throw.
    /// </summary>
    public async Task<TEntity> CreateAsync<TEntity>(TEntity entity) where TEntity : AutomationEntity
    {
        Any.IsNotNull( entity, nameof( entity ) );

        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        var resourceId = ResourceIdentifier.Parse( entity.ResourceId );
        var existingResource = ( TEntity )await dbContext
                                           .FindByResourceIdAsync( resourceId );

        // Only a local row in the DeletedInCloudConflict state is cleared. It is saved before the
        // client runs, so the client works with a context in which that row is already gone. Any
        // other existing row is left in place.
        if (existingResource?.SyncStatus == SyncStatus.DeletedInCloudConflict)
        {
            dbContext.Remove( existingResource );
            await dbContext.SaveChangesAsync();
        }

        var client = CreateClient(dbContext, entity);
        return ( TEntity )await client.CreateAsync(entity);
    }

    /// <summary>
    /// An Id of 0 marks an entity with no local row yet, so it is created. Any other Id, for
    /// example 42, is sent through UpdateAsync.
    /// </summary>
    public async Task<TEntity> CreateOrUpdateAsync<TEntity>(TEntity entity) where TEntity : AutomationEntity
    {
        Any.IsNotNull( entity, nameof( entity ) );

        if (entity.Id == 0)
        {
            return await CreateAsync( entity );
        }
        else
        {
            return await UpdateAsync( entity );
        }
    }

    /// <summary>
    /// RefreshAsync pulls the cloud copy into the local entity. Only AzureIntegrationException
    /// becomes a failed Result; other failures, such as a missing account row, still throw.
    /// </summary>
    public async Task<Result> DownloadAsync(AutomationEntity entity, CancellationToken cancellationToken = default)
    {
        Any.IsNotNull( entity, nameof(entity) );

        try
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
            var client = CreateClient(dbContext, entity);
            await client.RefreshAsync(entity);

            return Result.Ok();
        }
        catch (AzureIntegrationException ex)
        {
            return new Error( ErrorMessages.DownloadAutomationResourceError.FormatWith(ex.Message) ).CausedBy(ex);
        }
    }

    /// <summary>
    /// Sends the entity through the client that matches its runtime type and casts the client's
    /// returned entity back to TEntity; no exceptions are caught.
    /// </summary>
    public async Task<TEntity> UpdateAsync<TEntity>(TEntity entity) where TEntity : AutomationEntity
    {
        await using var context = await _dbContextFactory.CreateDbContextAsync();
        var client = CreateClient(context, entity);
        return ( TEntity )await client.UpdateAsync(entity);
    }

    /// <summary>
    /// Applies a partial change to an entity already stored locally. EF Core's SetValues copies
    /// each property of values whose name matches a property on the tracked entity. For example,
    /// new { Description = "x" } changes only Description, and the client then pushes the updated
    /// entity to the cloud.
    /// </summary>
    public async Task<Result> UpdateAsync(string resourceId, object values, CancellationToken cancellationToken = default)
    {
        try
        {
            var resourceIdentifier = ResourceIdentifier.Parse(resourceId);

            await using var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
            // The entity must already exist locally; a missing row throws and is returned as a
            // failed result.
            var existingEntity = await context.FindByResourceIdAsync(resourceIdentifier)
                ?? throw new InvalidOperationException( $"Entity with resource ID {resourceId} not found." );

            context.Entry(existingEntity).CurrentValues.SetValues(values);

            var client = CreateClient(context, existingEntity);
            // The client receives the same tracked instance that SetValues changed, in the same
            // context.
            await client.UpdateAsync(existingEntity);

            return Result.Ok();
        }
        catch (Exception ex) when (ex is AzureIntegrationException or InvalidOperationException)
        {
            return new Error( "Failed to update shared resource " + resourceId + ". Details: " + ex.Message )
                         .CausedBy( ex );
        }
    }

    /// <summary>
    /// Needs no database context; the returned client wraps the account's ARM resource directly.
    /// </summary>
    public IAutomationAccountClient CreateAccountClient(AutomationAccount account)
    {
        var accountResource = GetAutomationAccountResource(account);
        return new AutomationAccountClient(accountResource);
    }

    public IAutomationJobClient CreateJobClient(AutomationAccount account, AutomationRunbookJob job)
    {
        var accountResource = GetAutomationAccountResource(account);
        // The job is looked up by its JobName under the account's ARM resource.
        var jobResource = accountResource.GetAutomationJob(job.JobName);

        return new AutomationJobClient(jobResource);
    }

    public IAutomationTestJobClient CreateTestJobClient(AutomationRunbook runbook)
    {
        // Expects the runbook's Account navigation to be populated, because it supplies the ARM
        // resource ID.
        var accountResource = GetAutomationAccountResource(runbook.Account);
        var runbookResource = accountResource.GetAutomationRunbook(runbook.Name);

        return new AutomationTestJobClient( runbookResource );
    }

    /// <summary>
    /// The caller supplies the context and owns its lifetime; this client does not dispose it.
    /// </summary>
    public AutomationVariableClient CreateVariableClient(AutomationDbContext dbContext, AutomationAccount account)
    {
        var accountResource = GetAutomationAccountResource(account);
        var variables = accountResource.GetAutomationVariables();

        return new AutomationVariableClient(variables, dbContext, account);
    }

    /// <summary>
    /// Delegates to the account client; the signature allows a null Uri.
    /// </summary>
    public async Task<Uri?> GenerateUriWebhookAsync(AutomationAccount account, CancellationToken cancellationToken = default)
    {
        var client = CreateAccountClient(account);
        return await client.GenerateUriWebhookAsync(cancellationToken);
    }

    /// <summary>
    /// The account is loaded by the runbook's AccountId in a new context. Any exception becomes a
    /// failed Result whose message carries the runbook name and the exception message, but the
    /// exception itself is not attached as a cause.
    /// </summary>
    public async Task<Result> PublishAsync(AutomationRunbook runbook)
    {
        try
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var account = await dbContext.GetAccountAsync( runbook.AccountId );

            var client = CreateRunbookClient( dbContext, account );
            await client.PublishAsync( runbook );

            return Result.Ok();
        }
        catch( Exception ex )
        {
            return Result.Fail( $"Failed to publish runbook {runbook.Name}. {ex.Message}" );
        }
    }

    public async Task UploadDraftAsync(AutomationRunbook runbook)
    {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        var account = await dbContext.GetAccountAsync( runbook.AccountId );
        var client = CreateRunbookClient(dbContext, account);

        // An Id of 0 means the runbook has no local row yet, so it is created; otherwise only its
        // draft is uploaded. Exceptions from either path reach the caller.
        if( runbook.Id == 0 )
        {
            await client.CreateAsync( runbook );
        }
        else
        {
            await client.UploadDraftAsync( runbook );
        }
    }

    public async Task<Result<AutomationRunbookJob>> StartRunbookJobAsync( AutomationRunbook runbook, string hostName, IDictionary<string, string> parameters, CancellationToken cancellationToken = default )
    {
        var client = CreateAccountClient( runbook.Account );

        // Returns the account client's Result unchanged, and nothing is caught here.
        return await client.StartRunbookJobAsync( runbook, hostName, parameters, cancellationToken );
    }

    private AutomationCertificateClient CreateCertificateClient(AutomationDbContext dbContext, AutomationAccount account)
    {
        var accountResource = GetAutomationAccountResource(account);
        var certificates = accountResource.GetAutomationCertificates();

        return new AutomationCertificateClient(certificates, dbContext, account);
    }

    /// <summary>
    /// First throws InvalidOperationException when the context has no account row with the entity's
    /// AccountId. Types without a switch arm also throw InvalidOperationException. Every client
    /// gets the caller's context, so any database work it does shares that context.
    /// </summary>
    private IAutomationEntityClient CreateClient(AutomationDbContext dbContext, AutomationEntity entity)
    {
        var account = dbContext.Accounts
                               .First( a => a.Id == entity.AccountId );

        return entity switch
        {
            AutomationCertificate _ => CreateCertificateClient(dbContext, account),
            AutomationConnection _ => CreateConnectionClient(dbContext, account),
            AutomationCredential _ => CreateCredentialClient(dbContext, account),
            AutomationJobSchedule _ => CreateJobScheduleClient(dbContext, account),
            AutomationRunbook _ => CreateRunbookClient(dbContext, account),
            AutomationSchedule _ => CreateScheduleClient(dbContext, account),
            AutomationVariable _ => CreateVariableClient(dbContext, account),
            AutomationWebhook _ => CreateWebhookClient(dbContext, account),
            _ => throw new InvalidOperationException( $"The type {entity.GetType()} is not supported." )
        };
    }

    private AutomationConnectionClient CreateConnectionClient(AutomationDbContext dbContext, AutomationAccount account)
    {
        var accountResource = GetAutomationAccountResource(account);
        var connections = accountResource.GetAutomationConnections();

        return new AutomationConnectionClient(connections, dbContext, account);
    }

    private AutomationCredentialClient CreateCredentialClient(AutomationDbContext dbContext, AutomationAccount account)
    {
        var accountResource = GetAutomationAccountResource(account);
        var credentials = accountResource.GetAutomationCredentials();

        return new AutomationCredentialClient(credentials, dbContext, account);
    }

    private AutomationJobScheduleClient CreateJobScheduleClient(AutomationDbContext dbContext, AutomationAccount account)
    {
        var accountResource = GetAutomationAccountResource(account);
        var jobSchedules = accountResource.GetAutomationJobSchedules();

        return new AutomationJobScheduleClient(jobSchedules, dbContext, account);
    }

    private AutomationRunbookClient CreateRunbookClient(AutomationDbContext dbContext, AutomationAccount account)
    {
        var accountResource = GetAutomationAccountResource(account);
        var runbooks = accountResource.GetAutomationRunbooks();

        return new AutomationRunbookClient(runbooks, dbContext, account);
    }

    private AutomationScheduleClient CreateScheduleClient(AutomationDbContext dbContext, AutomationAccount account)
    {
        var accountResource = GetAutomationAccountResource(account);
        var schedules = accountResource.GetAutomationSchedules();

        return new AutomationScheduleClient(schedules, dbContext, account);
    }

    private AutomationWebhookClient CreateWebhookClient(AutomationDbContext dbContext, AutomationAccount account)
    {
        var accountResource = GetAutomationAccountResource(account);
        var webhooks = accountResource.GetAutomationWebhooks();

        return new AutomationWebhookClient(webhooks, dbContext, account);
    }

    private AutomationAccountResource GetAutomationAccountResource(AutomationAccount account)
    {
        // The ARM account resource is rebuilt from the account's stored ResourceId on every call,
        // so a malformed value fails here for every client type.
        var armAccountId = ResourceIdentifier.Parse( account.ResourceId );
        return _armClient.GetAutomationAccountResource(armAccountId);
    }

    /// <summary>
    /// Supplies a fresh context for each operation; the ArmClient below is shared by all clients
    /// this class creates.
    /// </summary>
    private readonly IDbContextFactory<AutomationDbContext> _dbContextFactory;
    private readonly ArmClient _armClient;
}
