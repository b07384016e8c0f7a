/*
 * Connects the studio to an external discovery process for activity design, finalization, command
 * lookup and type lookup. Each of these serializes a request, passes it with a verb ("design",
 * "finalize", "get-command" or "get-type-info") to the file service's InvokeDiscovery, and
 * deserializes the reply. The modules service supplies each module's discovery assembly path and
 * class. The active tenant's smart connection supplies values that are merged with the activity's
 * own values. Commands are cached per instance and type information in a static cache, alongside a
 * bounded observable list of recently used activities. InitializeAsync refreshes modules,
 * favorites and connections in that order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Shared.Discovery;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Newtonsoft.Json;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace Evmeto.RunbookStudio.Services
{
	public sealed class DiscoveryService : ServiceBase, IDiscoveryService
	{
		/// <summary>
		/// Cap on the recent list: once it holds 10 entries, the oldest (index 0) is dropped before
		/// a new one is added.
		/// </summary>
		const uint MaxMostRecentActivities = 10;
		/// <summary>
		/// Static, so cached type information, including fallback results, is shared by every
		/// instance and never evicted.
		/// </summary>
		static readonly ConcurrentDictionary<string, BasicTypeInfo> KnownTypes = new ConcurrentDictionary<string, BasicTypeInfo>();
		readonly CompositeDisposable _cleanUp;
		readonly IFileService _fileService;
		/// <summary>
		/// Keyed "Module.Command"; a lookup that throws stores nothing, so a later call retries
		/// discovery.
		/// </summary>
		readonly ConcurrentDictionary<string, PowerShellCommand> _commands;
		/// <summary>
		/// Kept in insertion order, oldest first.
		/// </summary>
		readonly SourceList<FavoriteActivity> _recentActivities;

		public DiscoveryService(ISmartConnectionService connectionService, IFavoritesService favoritesService, IFileService fileService, IMessageService messageService, IModulesService moduleService) : base(messageService)
		{
			_fileService = EnsureArg.IsNotNull(fileService, nameof(fileService));
			_commands = new ConcurrentDictionary<string, PowerShellCommand>();

			Modules = moduleService;
			Connections = connectionService;
			Favorites = favoritesService;

			_recentActivities = new SourceList<FavoriteActivity>();
			RecentActivities = _recentActivities.AsObservableList();

			// Connections is not included, so disposing this service does not dispose it.
			_cleanUp = new CompositeDisposable(Modules, Favorites, _recentActivities);
		}

		public ISmartConnectionService Connections { get; }

		public async Task<SmartDesign> DesignSmartActivityAsync(SmartActivity activity, string changedParameter)
		{
			Ensure.Any.IsNotNull(activity, nameof(activity));

			// Without a connection there is nothing to design, so an empty SmartDesign is returned
			// without starting discovery.
			if (activity.ConnectionId.IsNullOrEmpty())
			{
				return new SmartDesign();
			}

			// Run on the background thread, otherwise waiting for the WaitForExit on Process.Start can block
			return await Task.Run(()=> DesignSmartActivity(activity, changedParameter));
		}

		public IFavoritesService Favorites { get; }

		public CommandActivity FinalizeSmartActivity(SmartActivity activity, FinalizeOptions options = null)
		{
			EnsureArg.IsNotNull(activity);

			// The discovery reply supplies the command; the assignments below then overwrite its
			// authoring state with the smart activity's own values.
			var commandActivity = CreateCommandActivity(activity, options);

			commandActivity.Name = activity.Name;
			commandActivity.Description = activity.Description;
			commandActivity.ExceptionsToErrors = activity.ExceptionsToErrors;
			commandActivity.CustomParameters = activity.CustomParameters;
			commandActivity.IsCheckpoint = activity.IsCheckpoint;
			commandActivity.LoopExitCondition = new ConditionalExpression(activity.LoopExitCondition);
			commandActivity.LoopDelay = activity.LoopDelay;
			commandActivity.Position = activity.Position;
			commandActivity.CustomParameters = activity.CustomParameters;

			return commandActivity;
		}

		public PowerShellCommand GetCommand(string moduleName, string commandName)
		{
			if (TryGetCommand(moduleName, commandName, out var command))
			{
				return command;
			}

			// Every failure inside TryGetCommand, including discovery errors, surfaces as this
			// exception, so the underlying error text is not included.
			throw new PowerShellCommandNotFoundException("Failed to load PowerShell command " + commandName + ".");
		}

		public async Task<PowerShellCommand> GetCommandAsync(string moduleName, string commandName)
		{
			// Run on the background thread, otherwise waiting for the WaitForExit on Process.Start can block
			return await Task.Run(() => GetCommand(moduleName, commandName));
		}

		public IModulesService Modules { get; }

		public IObservableList<FavoriteActivity> RecentActivities { get; }

		/// <summary>
		/// Attempts to retrieve the command if it can be found.
		/// </summary>
		/// <param name="moduleName">Name of the module.</param>
		/// <param name="commandName">Name of the command.</param>
		/// <param name="result">The command.</param>
		/// <returns>A value indicating whether or not the operation succeeded.</returns>
		public bool TryGetCommand(string moduleName, string commandName, out PowerShellCommand result)
		{
			try
			{
				// Example: module "Az.Accounts" and command "Connect-AzAccount" give the key
				// "Az.Accounts.Connect-AzAccount"; a null module name concatenates as empty.
				var fullCommandName = string.Concat(moduleName, ".", commandName);
				// Under concurrent calls for the same key, GetOrAdd may run the factory more than
				// once, but only one result is stored.
				result = _commands.GetOrAdd(fullCommandName, _ => DoGetCommand(moduleName, commandName));
				return true;
			}
			catch (Exception)
			{
				// Any exception, whether from the discovery call or from deserialization, is
				// swallowed and reported as false.
				result = null;
				return false;
			}
		}

		public bool TryGetModule(string moduleName, out PowerShellModule result)
		{
			var module = Modules.LookupModule(moduleName);
			result = module.ValueOrDefault();
			return module.HasValue;
		}

		public IEnumerable<string> ListUnsupportedModules(IGraphicalRunbook runbook)
		{
			Ensure.Any.IsNotNull(runbook, nameof(runbook));

			// Only SmartActivity entries count, and module names are deduplicated first, so each
			// missing module is reported once.
			var output = runbook.Activities
				.OfType<SmartActivity>()
				.Select(x => x.ActivityType.ModuleName)
				.Distinct();

			var result = new List<string>();
			result.AddRange(output.Where(x => Modules.LookupModule(x).HasValue == false));

			return new ReadOnlyCollection<string>(result);
		}

		public void UpdateRecentlyUsed(Activity activity)
		{
			string moduleName;
			string commandName;

			// Only command and smart activities are tracked; any other activity type leaves the
			// list unchanged.
			switch (activity)
			{
				case CommandActivity commandActivity:
					moduleName = commandActivity.ActivityType.ModuleName;
					commandName = commandActivity.ActivityType.CommandName;
					break;
				case SmartActivity smartActivity:
					moduleName = smartActivity.ActivityType.ModuleName;
					commandName = smartActivity.ActivityType.CommandName;
					break;
				default:
					return;
			}

			// Activities without a module name are not recorded.
			if (moduleName.IsNullOrEmpty())
			{
				return;
			}

			// Edit applies the change as one batch, so subscribers receive a single change set.
			_recentActivities.Edit(updater =>
			{
				var favoriteActivity = new FavoriteActivity(moduleName, commandName);

				// No need to update if the activity is already in the list
				if (updater.Contains(favoriteActivity))
				{
					return;
				}

				// Remove an item if we're already at the maximum
				if (updater.Count == MaxMostRecentActivities)
				{
					// The equality check keeps the list at 10: with 10 items, removing one leaves
					// 9, and the add restores 10.
					updater.RemoveAt(0);
				}

				updater.Add(favoriteActivity);
			});
		}

		public static Exception ConnectionNotFoundException(string connectionName)
		{
			// A GUID-shaped argument gets the id wording; anything else gets the name wording.
			var isGuid = Guid.TryParse(connectionName, out _);
			var message = isGuid
				? $"Cound not find the connection with id '{connectionName}'."
				: $"Could not find a connection with name '{connectionName}'.";

			return new SmartConnectionNotFoundException(message);
		}

		public SmartDesign DesignSmartActivity(SmartActivity activity, string changedParameter)
		{
			Ensure.Any.IsNotNull(activity, nameof(activity));

			if (activity.ConnectionId.IsNullOrEmpty())
			{
				return new SmartDesign();
			}

			// Unlike CreateCommandActivity, a missing connection here throws
			// SmartConnectionNotFoundException instead of falling back.
			var connection = GetSmartConnection(activity.ConnectionId).ValueOrThrow(() => ConnectionNotFoundException(activity.ConnectionId));

			var discoveryInfo = GetDiscoveryInfo(activity.ActivityType.ModuleName);

			// Only send the strings through
			var configuration = new Dictionary<string, string>();
			// Connection values come after the activity's values, so the connection wins on a
			// duplicate key; for example, activity "Region"="west" and connection "Region"="east"
			// send "east".
			foreach (var x in activity.SmartValues.Concat(connection.Values))
				configuration[x.Key] = x.Value;

			var request = new DesignActivityRequest
			{
				ModulePath = discoveryInfo.DiscoveryAssemblyPath,
				DiscoveryClassName = discoveryInfo.DiscoveryClass,
				ActivityName = activity.ActivityType.CommandName,
				ChangedProperty = changedParameter,
				Configuration = configuration
			};

			// The request is written with Newtonsoft defaults, and the reply is read with
			// System.Text.Json.
			var parameters = JsonConvert.SerializeObject(request);
			var output = _fileService.InvokeDiscovery("design", parameters);
			return JsonSerializer.Deserialize<SmartDesign>(output);
		}

		public async Task InitializeAsync()
		{
			// Each refresh is awaited before the next one starts.
			await Modules.RefreshAsync();
			await Favorites.RefreshAsync();
			await Connections.RefreshAsync();
		}

		protected override void Dispose(bool disposing)
		{
			_cleanUp.Dispose();

			base.Dispose(disposing);
		}

		private CommandActivity CreateCommandActivity(SmartActivity smartActivity, FinalizeOptions options = null)
		{
			// A missing connection is not an error here; it selects the plain-command path below.
			var connection = GetSmartConnection(smartActivity.ConnectionId);

			if (connection.HasValue == false)
			{
				// Builds a plain CommandActivity from the command definition and keeps the smart
				// activity's Id; a PowerShellCommandNotFoundException from GetCommand is raised
				// outside the try.
				return new CommandActivity(new CommandActivityType(GetCommand(smartActivity.ActivityType.ModuleName, smartActivity.ActivityType.CommandName)), smartActivity.Id);
			}

			try
			{
				// Include type names so that custom objects can be translated cleanly
				var jsonSettings = new JsonSerializerSettings
				{
					TypeNameHandling = TypeNameHandling.Auto,
					DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
					FloatParseHandling = FloatParseHandling.Decimal
				};

				var discoveryInfo = GetDiscoveryInfo(smartActivity.ActivityType.ModuleName);

				// Only send the strings through
				var configuration = new Dictionary<string, string>();
				foreach (var x in smartActivity.SmartValues.Concat(connection.Value.Values))
					configuration[x.Key] = x.Value;

				var request = new FinalizeActivityRequest
				{
					ModulePath = discoveryInfo.DiscoveryAssemblyPath,
					DiscoveryClassName = discoveryInfo.DiscoveryClass,
					ActivityDefinition = smartActivity,
					Configuration = configuration,
					IsSplatEnabled = options?.Splatting ?? false,
				};

				var requestJson = JsonConvert.SerializeObject(request, jsonSettings);
				var responseJson = _fileService.InvokeDiscovery("finalize", requestJson);
				return JsonConvert.DeserializeObject<CommandActivity>(responseJson, jsonSettings);
			}
			catch (Exception ex)
			{
				// Every failure in the block, including missing discovery information, is rethrown
				// as DiscoveryException carrying only the original message.
				throw new DiscoveryException("Failed to generate PowerShell. " + ex.Message);
			}
		}
		
		private static DiscoveryException DiscoveryInfoNotFoundException(string moduleName)
		{
			return new DiscoveryException($"Failed to retrieve discovery information for the module '{moduleName}'.");
		}

		private PowerShellCommand DoGetCommand(string moduleName, string commandName)
		{
			var request = new GetCommandRequest { ModuleName = moduleName, CommandName = commandName };

			var output = _fileService.InvokeDiscovery("get-command", JsonConvert.SerializeObject(request));
			return output.DeserializeObject<PowerShellCommand>();
		}

		private DiscoveryInfo GetDiscoveryInfo(string moduleName)
		{
			// A module that is not found and a module without a DiscoveryType both lead to the
			// exception below.
			var discoveryInfo = Modules.LookupModule(moduleName)
				.ValueOrDefault()?.DiscoveryType;

			if (discoveryInfo == null)
			{
				throw DiscoveryInfoNotFoundException(moduleName);
			}

			return discoveryInfo;
		}

		/// <summary>
		/// This method tries to retrieve the smart connection for the active tenant.
		/// </summary>
		/// <param name="nameOrId">The name or id of the connection to find.</param>
		/// <returns>A <see cref="SmartConnection"/> that can be used to load the activity.</returns>
		private Optional<SmartConnection> GetSmartConnection(string nameOrId)
		{
			// A null, empty or whitespace-only value is treated as no connection.
			if (string.IsNullOrWhiteSpace(nameOrId))
			{
				return Optional.None<SmartConnection>();
			}

			// Only the active tenant's connections are searched.
			var found = Connections.TryGetActiveTenantSmartConnection(nameOrId, out var connection);
			if (found == false)
			{
				return Optional.None<SmartConnection>();
			}

			return connection;
		}
		
		public BasicTypeInfo GetTypeInformation(string typeName)
		{
			// An exception other than DiscoveryException escapes SafeTypeSearch, so nothing is
			// cached and the next call retries.
			return KnownTypes.GetOrAdd(typeName, SafeTypeSearch);
		}

		private BasicTypeInfo SafeTypeSearch(string typeName)
		{
			// This variant of the method will attempt to retrieve the type directly from the AppDomain. Since assemblies loaded for PowerShell discovery
			// use a specialized LoadContext, we'll need to ask it to retrieve the type instead

			string GetName()
			{
				return typeName.Split(".".ToCharArray(), 1, StringSplitOptions.RemoveEmptyEntries)
					.FirstOrDefault();
			}

			string GetFriendlyTypeName()
			{
				// Strips the generic arity marker; for example,
				// "System.Collections.Generic.List`1" becomes "System.Collections.Generic.List".
				var index = typeName.IndexOf('`');
				if (index != -1)
				{
					return typeName.Remove(index);
				}

				return typeName;
			}

			try
			{
				// The in-process lookup is tried first; only when it finds nothing is the raw type
				// name, not JSON, sent to discovery.
				var attempted = TypeExtensions.FindType(typeName);
				if (attempted != null)
				{
					return attempted.CreateTypeInformation();
				}

				var output = _fileService.InvokeDiscovery("get-type-info", typeName);
				return JsonSerializer.Deserialize<BasicTypeInfo>(output);
			}
			catch (DiscoveryException)
			{
				// Only DiscoveryException falls back to a name-only record, and that record is
				// then cached permanently in KnownTypes.
				return new BasicTypeInfo
				{
					Name = GetName(),
					FullName = GetFriendlyTypeName()
				};
			}
		}
	}
}
