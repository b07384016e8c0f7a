/*
 * Resolves a type name sent by a client into a BasicTypeInfo and returns it as JSON.
 * GetTypeInformation first checks the shared DiscoveryCache, then tries three searches in order:
 * the .NET Framework reference assemblies for System names, the PSModulePath folders using an
 * assembly-qualified name, and the PSModulePath folders again by namespace-derived file patterns.
 * The first type found is described with its public instance properties; if none is found, a
 * minimal entry built from the name alone is used. Either result is cached under the requested
 * name, and loaded assemblies are cached by file path so later lookups reuse them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Evmeto.RunbookStudio.Discovery.Core;
using Evmeto.RunbookStudio.Shared.Models;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Discovery
{
    public class GetTypeInformationCommand : DiscoveryCommand
    {
        private const char TypeNameSeparator = '`';
        private const string PsModulePath = "PSModulePath";
        private const string DllExtension = ".dll";
        private const string DllExtensionPattern = "*.dll";
        private const string SystemPrefix = "System.";
        private const string SystemReference46Path = @"Reference Assemblies\Microsoft\Framework\.NETFramework\v4.6.2";

        public GetTypeInformationCommand(string typeName, DiscoveryCache cache)
        {
            TypeName = typeName;
            // The cache is required because both lookup results and loaded assemblies are stored
            // in it, and Program hands the same instance to other commands.
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        public string TypeName { get; }

        public BasicTypeInfo GetTypeInformation()
        {
            // The key is the name exactly as requested, so differently written names for one type
            // are cached separately.
            if (_cache.TypeInformation.TryGetValue(TypeName, out BasicTypeInfo foundInfo))
            {
                return foundInfo;
            }

            var type = SearchReferenceAssemblies();

            if (type == null)
            {
                type = SearchUsingAssemblyQualifiedName();
            }

            if (type == null)
            {
                type = SearchModules();
            }

            BasicTypeInfo result;

            if (type == null)
            {
                result = DefaultTypeInformation();
            }
            else
            {
                result = CreateTypeInformation(type);
            }

            // The fallback is cached too, so a name that was not found is not searched for again
            // while the cache lives; TryAdd leaves any entry already present for this key in
            // place.
            _cache.TypeInformation.TryAdd(TypeName, result);

            return result;
        }

        protected override string DoRun()
        {
            var result = GetTypeInformation();
            return JsonConvert.SerializeObject(result);
        }

        private static BasicTypeInfo CreateTypeInformation(Type type)
        {
            var info = new BasicTypeInfo
            {
                Name = type.Name,
                FullName = type.FullName,
                DisplayName = GetDisplayName(type),
                IsGenericType = type.IsGenericType,
                AssemblyQualifiedName = type.AssemblyQualifiedName,
            };

            // Primitives, enums, strings and any generic type are returned without properties; a
            // List<T> gets its display name but no property list.
            if (type.IsPrimitive ||
                type.IsEnum ||
                type.IsGenericType ||
                type == typeof(string))
            {
                return info;
            }

            // Public instance properties are listed, inherited ones included, each as its name
            // plus the assembly-qualified name of its type.
            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                 .Select(x => new BasicPropertyInfo(x.Name, x.PropertyType.AssemblyQualifiedName));

            info.Properties.AddRange(properties);
            return info;
        }

        private BasicTypeInfo DefaultTypeInformation()
        {
            // Without a loaded type only the text is available: for a TypeName of My.Ns.Box`1,
            // Name is Box`1 (the last dot segment, backtick kept) and FullName is My.Ns.Box.
            var name = TypeName
                       .Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                       .LastOrDefault();

            return new BasicTypeInfo
            {
                Name = name,
                FullName = GetDisplayName(TypeName),
            };
        }

        private static string GetDisplayName(string typeName)
        {
            // Cuts at the first backtick, which marks the generic arity in CLR type names; names
            // without one are returned unchanged.
            var backtickIndex = typeName.IndexOf(TypeNameSeparator);

            if (backtickIndex != -1)
            {
                return typeName.Remove(backtickIndex);
            }

            return typeName;
        }

        private static string GetDisplayName(Type type)
        {
            var name = type.Name;

            if (!type.IsGenericType)
            {
                return name;
            }

            // Generic arguments are rendered recursively, so Dictionary`2 closed over String and
            // List`1 of Int32 displays as Dictionary<String, List<Int32>>, while an open List`1
            // displays as List<T>.
            var backtickIndex = name.IndexOf(TypeNameSeparator);

            if (backtickIndex > 0)
            {
                name = name.Remove(backtickIndex);
            }

            var names = type.GetGenericArguments().Select(GetDisplayName);
            name += "<" + string.Join(", ", names)
                          + ">";

            return name;
        }

        private static IEnumerable<string> ListPowerShellModulesPaths()
        {
            // PSModulePath is split on the platform path separator, duplicates are removed, and
            // folders that don't exist are filtered out as the sequence is enumerated. An unset or
            // blank variable yields no folders.
            var path = Environment.GetEnvironmentVariable(PsModulePath);

            if (!string.IsNullOrWhiteSpace(path))
            {
                return path
                       .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
                       .Distinct()
                       .Where(Directory.Exists);
            }

            return Enumerable.Empty<string>();
        }

        private static IEnumerable<string> ListSearchPatterns(string typeName)
        {
            var parts = typeName
                        .Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => x.Trim())
                        .ToList();

            // Yields file patterns from the longest namespace prefix down to the first segment,
            // never the full name: System.Collections.Generic.List gives
            // System.Collections.Generic*.dll, System.Collections*.dll, then System*.dll. A
            // one-segment name yields nothing.
            for (int i = parts.Count - 1; i != 0; i--)
            {
                yield return string.Join(".", parts.GetRange(0, i)) + DllExtensionPattern;
            }
        }

        /// <summary>
        /// Assumes the name is a fully qualified System type name whose assembly is
        /// among the .NET Framework reference assemblies.
        /// </summary>
        private Type SearchReferenceAssemblies()
        {
            // Only names starting with System., compared case-insensitively, are searched here;
            // others go straight to the next search.
            if (!TypeName.StartsWith(SystemPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // The reference folder sits under the 32-bit Program Files folder and targets
            // framework 4.6.2; if it is missing, every pattern finds no files and the method
            // returns null.
            var programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            var frameworkReferencePath = Path.Combine(programFilesPath, SystemReference46Path);

            foreach (var searchPattern in ListSearchPatterns(TypeName))
            {
                var filePaths = Directory.Exists(frameworkReferencePath)
                    ? Directory.GetFiles(frameworkReferencePath, searchPattern)
                    : new string[0];

                foreach (var filePath in filePaths)
                {
                    // Assembly.GetType returns null when the type isn't in that assembly, so the
                    // search moves on to the next file and then to broader patterns.
                    var type = TryLoadAssembly(filePath, out var assembly) ? assembly.GetType(TypeName) : null;

                    if (type != null)
                    {
                        return type;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Assumes the type name is in Fuly Qualified Assembly Name format
        /// "Type.FullName, AssemblyName, Version=0.0.0.0, Culture=neutral, PublicKeyToken=0123456789abcdef"
        /// where assembly is search within <code>PSModulePath</code> folders.
        /// </summary>
        private Type SearchUsingAssemblyQualifiedName()
        {
            var parts = TypeName.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 1)
            {
                return null;
            }

            var typeName = parts[0].Trim();
            var assemblyFileName = parts[1].Trim() + DllExtension;

            foreach (var modulesPath in ListPowerShellModulesPaths())
            {
                // Only the first file with that name found beneath each module folder is tried, so
                // another copy under the same folder is never loaded.
                var filePath = Directory.GetFiles(modulesPath, assemblyFileName, SearchOption.AllDirectories)
                                        .FirstOrDefault();

                if (filePath != null && TryLoadAssembly(filePath, out var assembly))
                {
                    var type = assembly.GetType(typeName, throwOnError: false);

                    if (type != null)
                    {
                        return type;
                    }
                }
            }

            return null;
        }

        private Type SearchModules()
        {
            // Patterns form the outer loop, so the most specific prefix is tried across every
            // module folder before a broader one, and the first match wins.
            foreach (var pattern in ListSearchPatterns(TypeName).ToList())
            {
                foreach (var modulesPath in ListPowerShellModulesPaths())
                {
                    foreach (var dllFile in Directory.GetFiles(modulesPath, pattern, SearchOption.AllDirectories))
                    {
                        if (TryLoadAssembly(dllFile, out var assembly))
                        {
                            var type = assembly.GetType(TypeName);

                            if (type != null)
                            {
                                return type;
                            }
                        }
                    }
                }
            }

            return null;
        }

        private bool TryLoadAssembly(string filePath, out Assembly result)
        {
            result = null;

            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            // A path already in the cache returns its assembly without loading the file again.
            if (_cache.LoadedAssemblies.TryGetValue(filePath, out result))
            {
                return true;
            }

            // Files that can't be read or aren't managed assemblies, such as native DLLs in module
            // folders, return false so the search continues; other exceptions propagate to the
            // caller.
            try
            {
                result = Assembly.LoadFrom(filePath);
                _cache.LoadedAssemblies.TryAdd(filePath, result);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (BadImageFormatException)
            {
                return false;
            }
        }

        private readonly DiscoveryCache _cache;
    }
}
