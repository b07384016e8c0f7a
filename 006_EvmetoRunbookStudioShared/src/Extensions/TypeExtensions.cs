using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    /// <title>TypeExtensions</title>
    /// <summary>
    /// Includes extensions to the frequently used .NET type. These extensions return
    /// information with regard to reflection, such as the name and the properties of
    /// a type, and classify types as numeric, boolean, nullable and so on.
    /// <para>
    /// In addition methods for checking type conversion and default values are available.
    /// </para>
    /// </summary>
    public static class TypeExtensions
    {
        /// <title>IsConstantValueDataSourceSupported </title>
        /// <summary>
        /// The member's attribute of the given type, or null where it has none.
        /// </summary>
        public static T GetAttribute<T>(this MemberInfo member, bool inherit = true) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(member, typeof(T), inherit);
        }

        /// <summary>Determines whether the specified type is eligible to specify at the power shell type level</summary>
        /// <remarks>
        /// The method considers a type eligible on the basis of
        /// its specified type supported in the accessed powershell API.
        /// </remarks>
        /// <param name="type">the type to check for the any data source is supported by this type or not</param>
        /// <returns>
        ///   <c>true</c> if the specified type is eligible; otherwise, <c>false</c> , if type is null.</returns>
        public static bool IsConstantValueDataSourceSupported(this Type type)
        {
            // byte is excluded on its own, before the IsPrimitive check further down, which would
            // otherwise accept it.
            if (null == type || typeof(byte) == type)
            {
                return false;
            }

            // Arrays are judged by their element type, so int[] is accepted and byte[] is too,
            // since the byte check above ran on the array type.
            if (type.IsArray)
            {
                // If it's an array, we can create a data source for the array element.
                type = type.GetElementType();
            }

            if (type.IsNullable())
            {
                type = Nullable.GetUnderlyingType(type);
            }

            // Matching PowerShell types by name avoids a reference to
            // System.Management.Automation.
            switch (type?.FullName)
            {
                case "System.Management.Automation.SwitchParameter":
                case "System.Management.Automation.PSObject":
                    return true;

                default:
                    if (type?.IsPrimitive == true)
                    {
                        return true;
                    }

                    if (type == typeof(string) || type == typeof(decimal) || type == typeof(object) || type == typeof(DateTime))
                    {
                        return true;
                    }

                    if (type == typeof(TimeSpan))
                    {
                        return true;
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// Types that are not in this table fall back to Type.Name in GetAlias, for example
        /// DateTime.
        /// </summary>
        private static readonly Dictionary<Type, String> Aliases = new Dictionary<Type, String>
                                                         {
                                                             { typeof(byte), "byte" },
                                                             { typeof(sbyte), "sbyte" },
                                                             { typeof(short), "short" },
                                                             { typeof(ushort), "ushort" },
                                                             { typeof(int), "int" },
                                                             { typeof(uint), "uint" },
                                                             { typeof(long), "long" },
                                                             { typeof(ulong), "ulong" },
                                                             { typeof(float), "float" },
                                                             { typeof(double), "double" },
                                                             { typeof(decimal), "decimal" },
                                                             { typeof(object), "object" },
                                                             { typeof(bool), "bool" },
                                                             { typeof(char), "char" },
                                                             { typeof(string), "string" },
                                                             { typeof(void), "void" }
                                                         };

        /// <title>GetAlias</title>
        /// <summary>
        /// This method is used to return the alias if the types is primitive other
        /// wise it will return the type name
        /// </summary>
        /// <seealso cref="System.ArgumentNullException" />
        /// <param name="type">any primitive type</param>
        /// <returns></returns>
        public static string GetAlias(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            string alias;
            if (Aliases.TryGetValue(type, out alias))
            {
                return alias;
            }
            return type.Name;
        }

        /// <title>IsBooleanType</title>
        /// <summary>
        /// Determines whether the specified  type is of boolean.
        /// </summary>
        /// <remarks>
        /// Besides <see cref="bool"/>, a PowerShell switch parameter is also
        /// considered to be boolean.
        /// </remarks>
        /// <param name="type">the type to check that its boolean or not</param>
        /// <returns>
        ///   <c>true</c> if the specified type is boolean; otherwise, <c>false</c></returns>
        public static bool IsBooleanType(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (type == typeof(bool))
            {
                return true;
            }
            // Matched by full name, so no PowerShell assembly reference is needed.
            if ("System.Management.Automation.SwitchParameter".Equals(type.FullName))
            {
                return true;
            }
            return false;
        }

        /// <title>IsNullable </title>
        /// <summary>
        /// Determines whether the specified type is of the nullable type that can contains
        /// null values.
        /// </summary>
        /// <seealso cref="System.Nullable" />
        /// <param name="type">the type to check for the nullable</param>
        /// <returns>
        ///   <c>true</c> if the specified type is nullable; otherwise, <c>false</c>.</returns>
        public static bool IsNullable(this Type type)
        {
            // Throws NullReferenceException on null. Only Nullable<T> counts, never reference
            // types.
            return (type.IsGenericType &&
                    (type.GetGenericTypeDefinition() == typeof(Nullable<>)));
        }

        /// <title>IsRelationOperatorsSupported </title>
        /// <summary>
        /// Determines whether the specified type supports relational operators,
        /// that is whether it is numeric or a date or time type.
        /// </summary>
        /// <param name="type">the type to check for the Relation</param>
        /// <returns>
        ///   <c>true</c> if the type is numeric, DateTime, TimeSpan or DateTimeOffset; otherwise, <c>false</c>.</returns>
        public static bool IsRelationOperatorsSupported(this Type type)
        {
            return IsNumericType(type) || typeof(DateTime) == type || typeof(TimeSpan) == type || typeof(DateTimeOffset) == type;
        }

        /// <title>IsNumericType</title>
        /// <summary>
        /// Determines whether the specified type is numeric.
        /// </summary>
        /// <example>
        /// <code>
        /// var bReturn = type.IsNumericType()
        /// </code>
        /// </example>
        /// <seealso cref="System.Type"/>
        /// <param name="type">to be tested to see if it is numeric.</param>
        /// <returns>
        ///   <c>true</c> if the specified type is numeric; otherwise, <c>false</c>.</returns>
        public static bool IsNumericType(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // Enums report their underlying type code, so an int-based enum counts as numeric.
            // Nullable<int> gives TypeCode.Object and does not.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:
                    return true;
                default:
                    return false;
            }
        }

        /// <title> IsFloatingType </title>
        /// <summary>
        /// Determines whether the specified type is floating type
        /// </summary>
        /// <seealso cref="System.Type"/>
        /// <param name="type">the type to check for the floating type</param>
        /// <returns>
        /// <c>true</c> if the specified type is floating type;
        /// otherwise, <c>false</c>.
        /// </returns>
        public static bool IsFloatingType(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // Decimal is counted as floating even though it is a base-10 type.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:
                    return true;
                default:
                    return false;
            }
        }


        /// <title>IsIntegerType </title>
        /// <summary>
        /// Determines whether the specified type is an integer or not.
        /// </summary>
        /// <seealso cref="System.Type" />
        /// <param name="type">the Type to ceck for .<see cref="System.Type"/></param>
        /// <returns>
        ///   <c>true</c> if the specified type is integer; otherwise, <c>false</c>.</returns>
        public static bool IsIntegerType(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    return true;
                default:
                    return false;
            }
        }

        /// <title>GetDefaultValue</title>
        /// <summary>This method returns the default value of the type</summary>
        /// <param name="type">type which you want to find default value for:<see cref="System.Type"/></param>
        /// <returns>default value for the type</returns>
        /// <seealso cref="DateTimeExtensions.TrimMilliseconds" />
        /// <example>
        /// <code>
        /// var defaultValue = type.GetDefaultValue();
        /// </code>
        /// </example>
        public static object GetDefaultValue(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if ("System.Management.Automation.SwitchParameter".Equals(type.FullName))
            {
                return false;
            }
            if (type == typeof(DateTime))
            {
                // Date types get the current UTC time, cut to whole seconds, instead of
                // default(T), so editors start from a usable value.
                return DateTime.UtcNow.TrimMilliseconds();
            }
            if (type == typeof(DateTimeOffset))
            {
                return DateTimeOffset.UtcNow.TrimMilliseconds();
            }
            // Reference types give null. A value type with no parameterless constructor cannot
            // occur, since structs always have one.
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <title>GetAllowedValues </title>
        /// <summary>This method returns all the available values for particular
        /// type. Currenlty only <see cref="bool"/> and <see cref="Enum"/> types
        /// available valid values can be returned.
        /// </summary>
        /// <param name="type">the type which you want to find allowed values for</param>
        /// <returns>collection of allowed values for the type</returns>
        /// <example>
        /// <code>
        /// var validValuesForBooleanType = type.GetAllowedValues()
        /// </code>
        /// </example>
        ///<seealso cref="bool" />
        ///<seealso cref="Enum" />
        public static IEnumerable<object> GetAllowedValues(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (type.IsEnum)
            {
                // Enum names are returned as strings, not enum values, while bool returns boxed
                // true and false.
                return Enum.GetNames(type);
            }
            if (type == typeof(bool))
            {
                return new List<object>() { true, false };
            }
            return new object[0];
        }


        /// <title>IsSaveToConverTo</title>
        /// <summary>
        /// This method checks if a type can be converted to destination type
        /// without throwing an error, in addition it supports the search of
        /// converters from types if there aren't any in source type.
        /// </summary>
        /// <seealso cref="System.ComponentModel.TypeConverter" />
        /// <seealso cref="System.ComponentModel.TypeDescriptor" />
        /// <param name="value">the object to convert</param>
        /// <param name="destinationType">the type to which the value should be converted</param>
        /// <returns><code>true</code> if the type can safely be converted,
        /// otherwise <code>false</code></returns>
        public static bool IsSaveToConverTo(this object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }
            // Null can go into any reference type, and also into Nullable<T>? No: Nullable<T> is a
            // value type, so this returns false for it.
            if (value == null)
            {
                // return true if destination type is not a value type
                return !destinationType.IsValueType;
            }
            // Asks the value's own converter first, then the destination type's converter.
            if (TypeDescriptor.GetConverter(value).CanConvertTo(destinationType))
            {
                return true;
            }
            if (TypeDescriptor.GetConverter(destinationType).CanConvertFrom(value.GetType()))
            {
                return true;
            }
            return false;
        }

        /// <title>GetFriendlyName</title>
        /// <summary>
        /// Returns the friendly user-defined name of the specified type. This includes the types with generic parameters.
        /// e.g. For a list type, it  returns List&lt;Int32&gt;
        /// For a dictionary type, it returns Dictionary&lt;String, Type&gt;
        /// Non generic types return the type name.
        /// </summary>
        /// <seealso cref="System.Type"/>
        /// <param name="type">The type for which  to  get the friendly name.</param>
        /// <returns>the name used for display purposes of the type.</returns>
        public static string GetFriendlyName(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            string friendlyName = type.Name;
            if (!type.IsGenericType)
            {
                return friendlyName;
            }

            // Generic names carry a backtick and arity, for example "List`1", which is removed
            // before the arguments are added.
            int backtickIndex = friendlyName.IndexOf('`');
            if (backtickIndex > 0)
            {
                friendlyName = friendlyName.Remove(backtickIndex);
            }
            var genericArguments = type.GetGenericArguments().Select(x => x.GetFriendlyName());
            friendlyName += "<" + String.Join(", ", genericArguments) + ">";

            return friendlyName;
        }

        /// <title>GetLoadableTypes</title>
        /// <summary>
        /// Tries to load the set of types defined in a given assembly.
        /// </summary>
        /// <seealso cref="System.Reflection.Assembly" />
        /// <param name="assembly">the given assembly to load the set of types from</param>
        /// <returns>the types that could be loaded</returns>
        public static IEnumerable<Type> GetLoadableTypes(this Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // A partly failed load still returns the types that did load. The slots for failed
                // types are null and are filtered out.
                return e.Types.Where(t => t != null);
            }
        }

        /// <title>FindType</title>
        /// <summary>
        /// Finds a type based on its type name from any assembly loaded into the current AppDomain.
        /// If the type name cannot be resolved to types in system, do a brute force through all of
        /// the assemblies looking for that type name, because it might reside in a custom DLL.
        /// </summary>
        /// <param name="typeName">(string) the short name of the type the search is for.</param>
        public static Type FindType(this string typeName)
        {
            Type type;

            // See if the type can be bound to using the AssemblyQualifiedName
            type = Type.GetType(typeName, false);
            if (type != null)
            {
                return type;
            }

            // Check the System assembly
            type = Type.GetType("System." + typeName, false);
            if (type != null)
            {
                return type;
            }


            // Try to find a type to resolve this name from any loaded assembly.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Without an assembly qualifier, the name must be namespace-qualified to match
                // here. The first loaded assembly that defines it wins.
                type = assembly.GetType(typeName, false);
                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }

        /// <title>Get Display Name</title>
        /// <summary>
        /// Returns the name used for display purposes of the type.
        /// </summary>
        /// <param name="type">The type to get a friendly name for.</param>
        /// <returns>The name used for display purposes of the type.</returns>
        public static string GetDisplayName(this Type type)
        {
            // Same as GetFriendlyName but without the null check.
            var friendlyName = type.Name;
            if (!type.IsGenericType)
            {
                return friendlyName;
            }

            var backtickIndex = friendlyName.IndexOf('`');
            if (backtickIndex > 0)
            {
                friendlyName = friendlyName.Remove(backtickIndex);
            }

            var genericArguments = type.GetGenericArguments().Select(GetDisplayName);
            friendlyName += "<" + String.Join(", ", genericArguments) + ">";

            return friendlyName;
        }

        /// <summary>
        ///  Creates type information based on reflection.
        /// </summary>
        /// <param name="type">Type used in the creation of the type information.</param>
        /// <returns>Type information with properties.</returns>
        public static BasicTypeInfo CreateTypeInformation(this Type type)
        {
            var typeInfo = new BasicTypeInfo
            {
                Name = type.Name,
                FullName = type.FullName,
                DisplayName = type.GetDisplayName(),
                IsGenericType = type.IsGenericType,
                AssemblyQualifiedName = type.AssemblyQualifiedName
            };

            // Generic types are returned without properties along with the primitives.
            if (type.IsPrimitive || type.IsEnum || type.IsGenericType || type == typeof(string))
            {
                // we don't search properties in primitive types, etc.
                return typeInfo;
            }

            // Only public instance properties are listed. Indexers are included too.
            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Select(x =>
                new BasicPropertyInfo(x.Name, x.PropertyType.AssemblyQualifiedName));

            typeInfo.Properties.AddRange(properties);

            return typeInfo;
        }
    }
}
