// Stand-in for the Azure Automation service behind the Azure.ResourceManager.Automation package:
// an in-process store of automation accounts and their items, keyed by resource id, one store per
// ArmClient. The resources and collections of this stub read and write it instead of sending
// requests through the ArmClient's pipeline. Not part of the real package's surface.
using System.Net;
using System.Runtime.CompilerServices;
using Azure.Core;
using Azure.ResourceManager.Automation.Models;
using Azure.ResourceManager.Models;

namespace Azure.ResourceManager.Automation;

/// <summary>Gives each stored item a copy of itself to hand out, so callers get snapshots.</summary>
internal interface IStoreData<out T> where T : ResourceData
{
    T Snapshot();
}

/// <summary>One stored item: its data and what the service keeps beside it.</summary>
internal sealed class StoreEntry(ResourceData data)
{
    public ResourceData Data { get; set; } = data;

    // Runbooks: published text, draft text and draft record, the test job and its streams.
    public string? PublishedContent { get; set; }
    public string? DraftContent { get; set; }
    public AutomationRunbookDraft? Draft { get; set; }
    public RunbookTestJob? TestJob { get; set; }
    public List<AutomationJobStream> TestJobStreams { get; } = [];

    // Jobs: their streams.
    public List<AutomationJobStream> Streams { get; } = [];

    // Credentials: the password, which the service keeps but never returns.
    public string? Secret { get; set; }
}

internal sealed class AutomationStore
{
    private static readonly ConditionalWeakTable<ArmClient, AutomationStore> Stores = new();

    private readonly Dictionary<string, StoreEntry> _entries = new(StringComparer.OrdinalIgnoreCase);

    public static AutomationStore For(ArmClient client) => Stores.GetValue(client, _ => new AutomationStore());

    public static ArmClient ClientOf(ArmResource resource) => resource.GetCachedClient(c => new ClientHolder(c)).Client;

    public object Sync => _entries;

    public static DateTimeOffset Now => DateTimeOffset.UtcNow;

    /// <summary>The entry with this id; a missing one answers 404 as the service does.</summary>
    public StoreEntry Find(ResourceIdentifier id)
    {
        return _entries.TryGetValue(id.ToString(), out var entry)
            ? entry
            : throw NotFound(id);
    }

    /// <summary>An item named in a request body (a job's runbook, a webhook's runbook, ...); no name answers 400.</summary>
    public StoreEntry FindChild(ResourceIdentifier accountId, string childType, string? name) =>
        string.IsNullOrEmpty(name)
            ? throw BadRequest($"The request names no {childType}.")
            : Find(accountId.AppendChildResource(childType, name));

    public bool Contains(ResourceIdentifier id) => _entries.ContainsKey(id.ToString());

    public T Get<T>(ResourceIdentifier id) where T : ResourceData, IStoreData<T>
    {
        lock (Sync)
        {
            return ((T)Find(id).Data).Snapshot();
        }
    }

    public IReadOnlyList<T> List<T>(ResourceIdentifier parentId, string childType) where T : ResourceData, IStoreData<T>
    {
        lock (Sync)
        {
            if (parentId.ResourceType == AutomationAccountResource.ResourceType)
            {
                Find(parentId);
            }

            var type = parentId.ResourceType + "/" + childType;
            return _entries.Values
                .Where(e => string.Equals(e.Data.Id.ResourceType, type, StringComparison.OrdinalIgnoreCase)
                            && string.Equals(e.Data.Id.Parent?.ToString(), parentId.ToString(), StringComparison.OrdinalIgnoreCase))
                .Select(e => ((T)e.Data).Snapshot())
                .ToList();
        }
    }

    public IReadOnlyList<T> ListByPrefix<T>(string prefix, ResourceType type) where T : ResourceData, IStoreData<T>
    {
        lock (Sync)
        {
            return _entries.Values
                .Where(e => e.Data.Id.ResourceType == type
                            && e.Data.Id.ToString().StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
                .Select(e => ((T)e.Data).Snapshot())
                .ToList();
        }
    }

    /// <summary>Adds or replaces an item; its automation account must exist.</summary>
    public StoreEntry Put(ResourceData data)
    {
        lock (Sync)
        {
            if (data.Id.Parent is { } parent && parent.ResourceType == AutomationAccountResource.ResourceType)
            {
                Find(parent);
            }

            if (_entries.TryGetValue(data.Id.ToString(), out var entry))
            {
                entry.Data = data;
                return entry;
            }

            entry = new StoreEntry(data);
            _entries.Add(data.Id.ToString(), entry);
            return entry;
        }
    }

    /// <summary>Removes an item, and with an account everything stored under it.</summary>
    public void Remove(ResourceIdentifier id)
    {
        lock (Sync)
        {
            Find(id);
            var key = id.ToString();
            foreach (var child in _entries.Keys.Where(k => k.StartsWith(key + "/", StringComparison.OrdinalIgnoreCase)).ToList())
            {
                _entries.Remove(child);
            }

            _entries.Remove(key);
        }
    }

    public static RequestFailedException NotFound(ResourceIdentifier id) =>
        new((int)HttpStatusCode.NotFound, $"The resource '{id}' was not found.", "NotFound", null);

    public static RequestFailedException BadRequest(string message) =>
        new((int)HttpStatusCode.BadRequest, message, "BadRequest", null);

    public static RequestFailedException Conflict(string message) =>
        new((int)HttpStatusCode.Conflict, message, "Conflict", null);

    private sealed class ClientHolder(ArmClient client)
    {
        public ArmClient Client { get; } = client;
    }
}

/// <summary>The raw response of a call answered by the store.</summary>
internal sealed class StoreResponse(int status, string reasonPhrase) : Response
{
    public static StoreResponse Ok() => new((int)HttpStatusCode.OK, "OK");

    public override int Status { get; } = status;

    public override string ReasonPhrase { get; } = reasonPhrase;

    public override Stream? ContentStream { get; set; }

    public override string ClientRequestId { get; set; } = Guid.NewGuid().ToString();

    public override void Dispose()
    {
    }

    protected override bool ContainsHeader(string name) => false;

    protected override IEnumerable<HttpHeader> EnumerateHeaders() => [];

    protected override bool TryGetHeader(string name, out string value)
    {
        value = string.Empty;
        return false;
    }

    protected override bool TryGetHeaderValues(string name, out IEnumerable<string> values)
    {
        values = [];
        return false;
    }

    public static Response<T> From<T>(T value) => Response.FromValue(value, Ok());
}

/// <summary>An operation the store has already finished, whatever WaitUntil asked.</summary>
internal sealed class StoreOperation<T>(T value) : ArmOperation<T>
{
    private readonly Response _response = StoreResponse.Ok();

    public override string Id { get; } = Guid.NewGuid().ToString();

    public override T Value { get; } = value;

    public override bool HasValue => true;

    public override bool HasCompleted => true;

    public override Response GetRawResponse() => _response;

    public override Response UpdateStatus(CancellationToken cancellationToken = default) => _response;

    public override ValueTask<Response> UpdateStatusAsync(CancellationToken cancellationToken = default) => new(_response);

    public override Response<T> WaitForCompletion(CancellationToken cancellationToken = default) => Response.FromValue(Value, _response);

    public override ValueTask<Response<T>> WaitForCompletionAsync(CancellationToken cancellationToken = default) => new(Response.FromValue(Value, _response));
}

/// <summary>A finished operation without a value (deletes, publishing, draft upload).</summary>
internal sealed class StoreOperation : ArmOperation
{
    private readonly Response _response = StoreResponse.Ok();

    public override string Id { get; } = Guid.NewGuid().ToString();

    public override bool HasCompleted => true;

    public override Response GetRawResponse() => _response;

    public override Response UpdateStatus(CancellationToken cancellationToken = default) => _response;

    public override ValueTask<Response> UpdateStatusAsync(CancellationToken cancellationToken = default) => new(_response);

    public override Response WaitForCompletionResponse(CancellationToken cancellationToken = default) => _response;

    public override ValueTask<Response> WaitForCompletionResponseAsync(CancellationToken cancellationToken = default) => new(_response);
}

/// <summary>A one-page listing read from the store when it is enumerated, as the service is asked then.</summary>
internal sealed class StorePageable<T>(Func<IReadOnlyList<T>> read) : AsyncPageable<T>
    where T : notnull
{
    public override async IAsyncEnumerable<Page<T>> AsPages(string? continuationToken = null, int? pageSizeHint = null)
    {
        await Task.Yield();
        yield return Page<T>.FromValues(read(), null, StoreResponse.Ok());
    }
}

/// <summary>
/// The status moves of a recorded job or test job. Jobs are not executed, so a job stays where
/// its last move put it.
/// </summary>
internal static class JobStatusMoves
{
    private static readonly AutomationJobStatus[] Ended = [AutomationJobStatus.Completed, AutomationJobStatus.Failed, AutomationJobStatus.Stopped];

    private static readonly AutomationJobStatus[] Suspendable = [AutomationJobStatus.New, AutomationJobStatus.Activating, AutomationJobStatus.Running, AutomationJobStatus.Resuming];

    public static bool HasEnded(AutomationJobStatus status) => Ended.Contains(status);

    public static AutomationJobStatus Stop(AutomationJobStatus current) =>
        HasEnded(current) ? throw AutomationStore.BadRequest($"The job cannot be stopped in status {current}.") : AutomationJobStatus.Stopped;

    public static AutomationJobStatus Suspend(AutomationJobStatus current) =>
        Suspendable.Contains(current) ? AutomationJobStatus.Suspended : throw AutomationStore.BadRequest($"The job cannot be suspended in status {current}.");

    public static AutomationJobStatus Resume(AutomationJobStatus current) =>
        current == AutomationJobStatus.Suspended ? AutomationJobStatus.Resuming : throw AutomationStore.BadRequest($"The job cannot be resumed in status {current}.");
}

/// <summary>The calls every collection and resource of the stand-in make on the store.</summary>
internal static class StoreCalls
{
    /// <summary>Creates or replaces the item with this id from what <paramref name="build"/> makes of the stored one.</summary>
    public static Task<ArmOperation<TResource>> Put<TData, TResource>(ArmClient client, ResourceIdentifier id, Func<TData?, TData> build, Func<TData, TResource> make)
        where TData : ResourceData, IStoreData<TData>
    {
        var store = AutomationStore.For(client);
        TData data;
        lock (store.Sync)
        {
            var existing = store.Contains(id) ? (TData)store.Find(id).Data : null;
            data = build(existing);
            store.Put(data);
        }

        return Task.FromResult<ArmOperation<TResource>>(new StoreOperation<TResource>(make(data.Snapshot())));
    }

    /// <summary>Changes a copy of the stored item and stores that copy.</summary>
    public static Task<Response<TResource>> Update<TData, TResource>(ArmClient client, ResourceIdentifier id, Action<TData> change, Func<TData, TResource> make)
        where TData : ResourceData, IStoreData<TData>
    {
        var store = AutomationStore.For(client);
        TData data;
        lock (store.Sync)
        {
            var entry = store.Find(id);
            data = ((TData)entry.Data).Snapshot();
            change(data);
            entry.Data = data;
        }

        return Task.FromResult(StoreResponse.From(make(data.Snapshot())));
    }

    public static Task<Response<TResource>> Get<TData, TResource>(ArmClient client, ResourceIdentifier id, Func<TData, TResource> make)
        where TData : ResourceData, IStoreData<TData> =>
        Task.FromResult(StoreResponse.From(make(AutomationStore.For(client).Get<TData>(id))));

    public static AsyncPageable<TResource> List<TData, TResource>(ArmClient client, ResourceIdentifier accountId, string childType, Func<TData, TResource> make)
        where TData : ResourceData, IStoreData<TData>
        where TResource : notnull
    {
        var store = AutomationStore.For(client);
        return new StorePageable<TResource>(() => store.List<TData>(accountId, childType).Select(make).ToList());
    }

    public static Task<ArmOperation> Delete(ArmClient client, ResourceIdentifier id)
    {
        AutomationStore.For(client).Remove(id);
        return Task.FromResult<ArmOperation>(new StoreOperation());
    }
}
