/*
 * Keeps an in-memory catalogue of PowerShell modules, built from the file service's "list-modules"
 * discovery output and from JSON manifests next to each module file. Modules sit in a DynamicData
 * SourceCache keyed by name. Two derived caches split them by whether a discovery manifest was
 * read. Connection types from the -Connection.json or -Automation.json manifests go into a
 * separate dictionary keyed by connection type name. RefreshAsync rebuilds both stores in one
 * cache edit on a thread-pool thread, and the lookups return whatever was last loaded.
 */
using System.IO;
using DynamicData;
using DynamicData.Kernel;

using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

using EnsureThat;

using FluentResults;

using Newtonsoft.Json;
using System.Reactive.Disposables;

namespace Evmeto.RunbookStudio.Services;
public sealed class ModulesService : IModulesService, IDisposable
{
    /// <summary>
    /// Keyed by ConnectionTypeName, so two modules declaring the same type name leave only the one
    /// processed last.
    /// </summary>
    private readonly Dictionary<string, SmartConnectionType> _connectionTypes;
    private readonly SourceCache<PowerShellModule, string> _modules;
    private readonly CompositeDisposable _cleanUp;
    private readonly IFileService _fileService;

    public ModulesService(IFileService fileService)
    {
        _fileService = Ensure.Any.IsNotNull(fileService);

        // Keyed by module name; a duplicate name in the discovery list replaces the earlier entry.
        _modules = new SourceCache<PowerShellModule, string>(x => x.Name);
        _connectionTypes = new Dictionary<string, SmartConnectionType>();

        // SmartModules and DumbModules use complementary predicates, so every cached module
        // appears in exactly one of them.
        SmartModules = _modules.Connect(IsSmartModule).AsObservableCache();
        DumbModules = _modules.Connect(IsDumbModule).AsObservableCache();
        // Disposing _cleanUp tears down the source cache and both derived caches together.
        _cleanUp = new CompositeDisposable(_modules, SmartModules, DumbModules);
    }

    public IObservableCache<PowerShellModule, string> SmartModules { get; }

    public IObservableCache<PowerShellModule, string> DumbModules { get; }

    /// <summary>
    /// Results are always sorted by name, after the optional filter is applied.
    /// </summary>
    public IEnumerable<PowerShellModule> ListModules(Func<PowerShellModule, bool>? predicate = null)
    {
        if (predicate is null)
        {
            return _modules.Items.OrderBy(x => x.Name);
        }

        return _modules.Items.Where(predicate).OrderBy(x => x.Name);
    }

    public Optional<PowerShellModule> LookupModule(string name)
    {
        return _modules.Lookup(name);
    }

    public bool TryGetSmartConnectionType(string name, out SmartConnectionType result)
    {
        // Lookup returns an Optional, so an unknown name yields false with result set to the
        // type's default value.
        var connectionType = _connectionTypes.Lookup(name);
        result = connectionType.ValueOrDefault();
        return connectionType.HasValue;
    }

    public SmartConnectionType GetSmartConnectionType(string name)
    {
        var connectionType = _connectionTypes.Lookup(name);
        // Unknown names return the default value rather than throwing.
        return connectionType.ValueOrDefault();
    }

    public IEnumerable<SmartConnectionType> ListSmartConnectionTypes()
    {
        // This is the dictionary's live value collection, so it reflects the next Refresh, which
        // clears it first.
        return _connectionTypes.Values;
    }

    public IEnumerable<DiscoveryInfo> ListDiscoveryInfo()
    {
        // Only modules whose discovery manifest was read during Refresh have a DiscoveryType.
        return _modules.Items.Select(x => x.DiscoveryType).Where(x => x is not null);
    }

    public async Task RefreshAsync()
    {
        // Runs the discovery process and file reads on the thread pool, so cache change
        // notifications are raised there too.
        await Task.Run(Refresh);
    }

    /// <summary>
    /// Try to read the connection type information for an Azure Automation representation of a module - xyz-Automation.json.
    /// </summary>
    public bool TryGetAzureConnectionType(string moduleName, out SmartConnectionType? result)
    {
        // read connection info (if it's present)
        Ensure.String.IsNotNullOrEmpty(moduleName, nameof(moduleName));

        // Only modules in the current cache are checked. True means the manifest file exists, with
        // result set to whatever it deserialized to.
        var module = LookupModule(moduleName);
        if (module.HasValue)
        {
            return TryReadAzureConnectionType(module.Value, out result);
        }

        result = null;
        return false;
    }

    public void Dispose()
    {
        _cleanUp?.Dispose();
    }

    private static bool IsDumbModule(PowerShellModule module)
    {
        return module.DiscoveryType is null;
    }

    private static bool IsSmartModule(PowerShellModule module)
    {
        return module.DiscoveryType is not null;
    }

    private IList<PowerShellModule> ListPowerShellModules()
    {
        // A null deserialization result becomes an empty list, which leaves the cache empty after
        // Refresh.
        var modulesJson = _fileService.InvokeDiscovery("list-modules", null);
        return modulesJson.DeserializeObject<IList<PowerShellModule>>() ?? new List<PowerShellModule>();
    }

    private void Refresh()
    {
        var modules = ListPowerShellModules();

        // Clearing and refilling inside one Edit lets subscribers receive a single change set.
        // DiscoveryType is set before that change set is emitted, so the derived caches filter on
        // the final value.
        _modules.Edit(updater =>
        {
            updater.Clear();
            _connectionTypes.Clear();

            // Modules that export no commands are left out of the catalogue.
            foreach (var module in modules.Where(x => x.Commands.Any()))
            {
                updater.AddOrUpdate(module);
                
                // Without a path there is no directory to look for manifests in.
                if (!module.Path.IsNullOrEmpty())
                {
                    if (TryReadDiscoveryType(module, out var discoveryInfo))
                    {
                        module.DiscoveryType = discoveryInfo;
                    }

                    if (TryReadSmartConnectionType(module, out var connectionInfo))
                    {
                        // _connectionTypes is keyed by ConnectionType, not ModuleName
                        if (connectionInfo != null)
                        {
                            _connectionTypes[connectionInfo.ConnectionTypeName] = connectionInfo;
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// Looks only for "&lt;name&gt;-Automation.json", e.g. module Foo at C:\m\Foo\Foo.psd1 gives
    /// C:\m\Foo\Foo-Automation.json.
    /// </summary>
    private bool TryReadAzureConnectionType(PowerShellModule module, out SmartConnectionType? result)
    {
        result = null;

        // GetDirectoryName returns null for a root path or a null path.
        var exportedModulePath = Path.GetDirectoryName(module.Path);
        if (exportedModulePath == null)
        {
            return false;
        }

        var discoveryPath = Path.Combine(exportedModulePath, module.Name + "-Automation.json");
        if (!_fileService.FileExists(discoveryPath))
        {
            // no discovery information
            return false;
        }

        // Process discovery manifest
        var json = _fileService.ReadAllText(discoveryPath);
        result = json.DeserializeObject<SmartConnectionType>();
        return true;
    }
    /// <summary>
    /// A manifest without DiscoveryAssembly is treated as absent. Otherwise the assembly path is
    /// made relative to the module directory, e.g. "Foo.Discovery.dll" becomes
    /// C:\m\Foo\Foo.Discovery.dll.
    /// </summary>
    private bool TryReadDiscoveryType(PowerShellModule module, out DiscoveryInfo? result)
    {
        result = null;

        var exportedModulePath = Path.GetDirectoryName(module.Path);
        if (exportedModulePath == null)
        {
            return false;
        }

        var discoveryPath = Path.Combine(exportedModulePath, module.Name + Shared.Constants.DiscoveryFileNameSuffix);
        if (!_fileService.FileExists(discoveryPath))
        {
            // no discovery information
            return false;
        }

        // Process discovery manifest
        var json = _fileService.ReadAllText(discoveryPath);
        result = json.DeserializeObject<DiscoveryInfo>();
        if (result?.DiscoveryAssembly == null)
        {
            // did not deserialize compute metadata, ignoring
            return false;
        }

        result.DiscoveryAssemblyPath = Path.Combine(exportedModulePath, result.DiscoveryAssembly);
        return true;
    }

    /// <summary>
    /// Prefers "&lt;name&gt;-Connection.json" and falls back to "&lt;name&gt;-Automation.json" only
    /// when the first file is missing.
    /// </summary>
    private bool TryReadSmartConnectionType(PowerShellModule module, out SmartConnectionType? result)
    {
        result = null;

        var exportedModulePath = Path.GetDirectoryName(module.Path);
        if (exportedModulePath == null)
        {
            return false;
        }

        var discoveryPath = Path.Combine(exportedModulePath, module.Name + "-Connection.json");
        if (!_fileService.FileExists(discoveryPath))
        {
            discoveryPath = Path.Combine(exportedModulePath, module.Name + "-Automation.json");
            if (!_fileService.FileExists(discoveryPath))
            {
                return false;
            }
        }

        // Process connection manifest
        var json = _fileService.ReadAllText(discoveryPath);
        result = json.DeserializeObject<SmartConnectionType>();
        return true;
    }
}
