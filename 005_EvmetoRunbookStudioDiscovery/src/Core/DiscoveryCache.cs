/*
 * Holds three concurrent lookup tables for discovery: loaded assemblies and commands with
 * case-insensitive ordinal keys, and type information with case-sensitive ordinal keys, so "Foo"
 * and "foo" are separate type entries.
 */
using Evmeto.RunbookStudio.Shared.Models;
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace Evmeto.RunbookStudio.Discovery.Core
{
    public sealed class DiscoveryCache
    {
        public ConcurrentDictionary<string, Assembly> LoadedAssemblies { get; } = new ConcurrentDictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        public ConcurrentDictionary<string, BasicTypeInfo> TypeInformation { get; } = new ConcurrentDictionary<string, BasicTypeInfo>(StringComparer.Ordinal);

        public ConcurrentDictionary<string, PowerShellCommand> Commands { get; } = new ConcurrentDictionary<string, PowerShellCommand>(StringComparer.OrdinalIgnoreCase);
    }
}
