/*
 * Declares operations on a subscription: streaming its automation accounts keyed by string, and
 * enabling, disabling and updating license keys, each returning a FluentResults Result.
 */
using System;
using System.Threading.Tasks;
using DynamicData;
using FluentResults;
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Services
{
    public interface ISubscriptionService
    {
        IObservable<IChangeSet<AutomationAccount, string>> Connect(Subscription subscription);

        Task<Result> DisableAsync(Subscription subscription);

        Task<Result> EnableAsync(Subscription subscription);

        Task<Result> UpdateLicenseKeysAsync(Subscription subscription);
    }
}
