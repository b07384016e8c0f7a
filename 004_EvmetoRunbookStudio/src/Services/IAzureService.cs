using Evmeto.RunbookStudio.Cloud;
using DynamicData;
using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Services
{
    /// <summary>
    /// Sign-in, active selections and generic create, update, delete and download of automation
    /// entities.
    /// </summary>
    public interface IAzureService : IDisposable
    {
        /// <summary>
        /// Get or set the active automation account.
        /// </summary>
        AutomationAccount? ActiveAutomationAccount { get; set; }

        /// <summary>
        /// Get or set the user's active subscription. This subscription will be used in dialogs 
        /// where the subscription could be selected automatically.
        /// </summary>
        Subscription? ActiveSubscription { get; set; }

        /// <summary>
        /// Get an observable cache of the Azure Automation accounts that the user can access.
        /// </summary>
        IObservableCache<AutomationAccount, string> AutomationAccounts { get; }

        /// <summary>
        /// Get the current connection state
        /// </summary>
        IAzureConnectionState ConnectionState { get; }

        /// <summary>
        /// Observable connection state, changing when the Azure service connects/disconnects from Azure
        /// </summary>
        IObservable<bool> IsConnectedObservable { get; }

        /// <summary>
        /// Returns whether the service is currently signed in
        /// </summary>
        bool IsSignedIn { get; }

        /// <summary>
        /// Get an observable cache of the Azure subscriptions that the user can access.
        /// </summary>
        IObservableCache<Subscription, string> Subscriptions { get; }

        /// <summary>
        /// Attempts to get an control access token to Azure and connect to Azure.
        /// </summary>
        void ConnectToAzure();

        /// <summary>
        /// Creates a new Azure Resource Manager entity of the specified type, with the specified 
        /// settings, within the specified resource group and automation account scope.
        /// </summary>
        Task<TEntity> CreateAsync<TEntity>(TEntity entity) where TEntity : AutomationEntity;

        /// <summary>
        /// Creates a job client for the specified runbook.
        /// </summary>
        IAutomationJobClient CreateJobClient(AutomationAccount account, AutomationRunbookJob job);

        /// <summary>
        /// Creates a new entity with the specified name or updates an existing entity of that type and name.
        /// </summary>
        Task<TEntity> CreateOrUpdateAsync<TEntity>(TEntity entity) where TEntity : AutomationEntity;

        /// <summary>
        /// Creates a test job client for the specified draft.
        /// </summary>
        IAutomationTestJobClient CreateTestJobClient(AutomationRunbook runbook);

        /// <summary>
        /// Deletes an existing entity with the specified resource name. 
        /// Use this to delete runbook jobs, variables, certificates, and any other resources that 
        /// exist within an Automation Account or Resource group.
        /// </summary>
        Task<Result> DeleteAsync(AutomationEntity entity, CancellationToken cancellationToken = default);

        /// <summary>
        /// Disconnected the control connection and AD token.
        /// </summary>
        void DisconnectFromAzure();

        /// <summary>
        /// Downloads the values of the specified entity.
        /// </summary>
        Task<Result> DownloadAsync(AutomationEntity entity, CancellationToken cancellationToken = default);

        /// <summary>
        /// Find a certificate by name.
        /// </summary>
        AutomationCertificate? FindCertificateByName(string name);

        /// <summary>
        /// Looks up a connection by name.
        /// </summary>
        AutomationConnection? FindConnectionByName(string name);

        /// <summary>
        /// Find a credential by name.
        /// </summary>
        AutomationCredential? FindCredentialByName(string name);

        /// <summary>
        /// Returns every runbook as a snapshot list.
        /// </summary>
        IReadOnlyList<AutomationRunbook> GetAllRunbooks();

        /// <summary>
        /// Find a runbook by name.
        /// </summary>
        AutomationRunbook? FindRunbookByName(string name);

        /// <summary>
        /// Finds a subscription by id.
        /// </summary>
        Subscription? FindSubscription(string subscriptionId);

        /// <summary>
        /// Find a variable by name.
        /// </summary>
        AutomationVariable? FindVariableByName(string name);

        /// <summary>
        /// Generate a webhook link
        /// </summary>
        Task<Uri> GenerateUriWebhookAsync(AutomationAccount account, CancellationToken cancellationToken = default);

        /// <summary>
        /// Lists all shared resources in the specified account that match the predicate.
        /// </summary>
        IList<T> ListSharedResources<T>(AutomationAccount automationAccount, Predicate<T>? predicate = null) where T : AutomationEntity;

        /// <summary>
        /// Looks up a resource by name.
        /// </summary>
        T? LookupByName<T>(AutomationAccount automationAccount, string name) where T : AutomationEntity;

        /// <summary>
        /// Publishes the specified runbook
        /// </summary>
        Task<Result> PublishAsync(AutomationRunbook runbook, CancellationToken cancellationToken = default);

        /// <summary>
        /// Starts a runbook job with the specified settings.
        /// </summary>
        Task<Result<AutomationRunbookJob>> StartRunbookJobAsync(AutomationRunbook runbook, string? hostName, IDictionary<string, string> parameters, CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates an existing entity with an update request.
        /// </summary>
        Task<Result> UpdateAsync(string resourceId, object values, CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates an existing entity with an update request.
        /// </summary>
        Task<TEntity> UpdateAsync<TEntity>(TEntity entity) where TEntity : AutomationEntity;

        /// <summary>
        /// Uploads a draft of the specified runbook
        /// </summary>
        Task UploadRunbookDraftAsync(AutomationRunbook runbook, CancellationToken cancellationToken = default);
    }
}
