using EnsureThat;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Extensions
{
    public static class ConnectionAssetExtensions
    {
        /// <summary>
        /// Fills a default for each field defined on the type that the connection has no value for;
        /// values already present are kept, even if empty. Field values are stored as strings.
        /// </summary>
        public static void CleanFieldValues(this AutomationConnection connectionAsset, AutomationConnectionType connectionType)
        {
            ArgumentNullException.ThrowIfNull(connectionAsset);
            ArgumentNullException.ThrowIfNull(connectionType);

            // Fill in defaults for any missing field values on the connection based on that field's type and the defaults set on that type
            foreach (var fieldDefinition in connectionType.FieldDefinitions)
            {
                // A type name that can't be resolved falls back to string.
                var fieldType = Type.GetType(fieldDefinition.TypeName) ?? typeof(string);
                if (connectionAsset.FieldValues.TryGetValue(fieldDefinition.Name, out _))
                {
                    continue;
                }

                // The default comes from the field's runtime type and is converted to text before
                // it is stored.
                var defaultValue = fieldType.GetDefaultValue().ToSafeString();
                connectionAsset.FieldValues[fieldDefinition.Name] = defaultValue;
            }
        }
    }
}
