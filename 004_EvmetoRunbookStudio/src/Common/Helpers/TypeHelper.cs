/*
 * Turns PowerShell or .NET type names into plain names or runtime types. ParseTypeName strips
 * assembly details and a Nullable wrapper from a type name string. GetUnderlyingTypeFromName
 * resolves a name to a Type, maps a few PowerShell types specially, and falls back to object
 * whenever it cannot resolve one.
 */
using System;
using System.Management.Automation;
using System.Text.RegularExpressions;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Common.Helpers;

public static class TypeHelper
{
    public static string ParseTypeName(string typeName)
    {
        if (string.IsNullOrEmpty(typeName))
        {
            return typeof(object).FullName!;
        }

        // Example: "System.Nullable`1[[System.Int32, mscorlib]]" yields "System.Int32", and any
        // array brackets after the inner name are dropped; the arity here matches a single digit.
        var match = Regex.Match(typeName, @"^System\.Nullable\`\d\[\[(\w+(?:\.\w+)*)(?:\[\])?");
        if (match.Success)
        {
            return match.Groups[1].Value;
        }

        // Keeps the leading dotted name plus one optional [] and cuts the rest, so
        // "System.String[], mscorlib" yields "System.String[]".
        match = Regex.Match(typeName, @"^(\w+(?:\.\w+)*(?:\[\])?)");
        if (match.Success)
        {
            return match.Groups[1].Value;
        }

        return typeName;
    }

    public static Type GetUnderlyingTypeFromName(this string typeName)
    {
        if (string.IsNullOrEmpty(typeName))
        {
            return typeof(object);
        }

        if (typeName.Equals(typeof(SwitchParameter).FullName, StringComparison.OrdinalIgnoreCase))
        {
            return typeof(SwitchParameter);
        }

        if (typeName.Equals(typeof(PSCredential).FullName, StringComparison.OrdinalIgnoreCase))
        {
            return typeof(PSCredential);
        }

        if (typeName.Equals(typeof(PSObject).FullName, StringComparison.OrdinalIgnoreCase))
        {
            return typeof(object);
        }

        if (typeName.Equals(typeof(System.Collections.Hashtable).FullName, StringComparison.OrdinalIgnoreCase))
        {
            return typeof(System.Collections.Hashtable);
        }

        if (typeName.Equals(typeof(PSObject[]).FullName, StringComparison.OrdinalIgnoreCase))
        {
            return typeof(object);
        }

        var result = Type.GetType(typeName, false);

        if (result is null)
        {
            return typeof(object);
        }

        // Arrays collapse to their element type before the Nullable check, so the name of an array
        // of nullable ints resolves to int.
        if (result.IsArray)
        {
            result = result.GetElementType() ?? typeof(object);
        }

        if (result.IsNullable())
        {
            result = Nullable.GetUnderlyingType(result) ?? typeof(object);
        }

        return result;
    }
}
