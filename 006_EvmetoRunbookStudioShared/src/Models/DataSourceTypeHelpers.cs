/*
 * Maps between DataSourceType values, concrete IDataSource classes and display labels.
 * CreateDataSource builds a fresh, empty data source for a chosen kind. GetTypeCode recovers the
 * kind from an existing instance by runtime type tests, and GetDescription gives the label for a
 * kind. The three switches list the same kinds, so a new kind must be added to all three or it
 * falls through to the not-configured defaults.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Utility class for working with <see cref="DataSourceType"/>
    /// </summary>
    public static class DataSourceTypeHelpers
    {
        /// <summary>
        /// Creates an instance of the specified data source type.
        /// </summary>
        /// <param name="dataSourceType"></param>
        /// <param name="defaultValue">Default value for constant value type</param>
        public static IDataSource CreateDataSource(this DataSourceType dataSourceType, object defaultValue = null)
        {
            // Each call returns a new instance, so data sources created here are never shared
            // between callers.
            switch (dataSourceType)
            {
                case DataSourceType.ActivityOutput:
                    return new ActivityOutputDataSource();

                case DataSourceType.CertificateAsset:
                    return new CertificateAssetDataSource();

                case DataSourceType.ConnectionAsset:
                    return new ConnectionAssetDataSource();

                case DataSourceType.ConstantValue:
                    // Only the constant kind uses defaultValue. Its type name is then taken from
                    // that value, and a null default leaves both the value and the type name null.
                    return new ConstantValueDataSource(defaultValue);

                case DataSourceType.CredentialAsset:
                    return new CredentialAssetDataSource();

                case DataSourceType.EmptyStringConstantValue:
                    return new EmptyStringConstantValueDataSource();

                case DataSourceType.NullConstantValue:
                    return new NullConstantValueDataSource();

                case DataSourceType.PowerShellExpression:
                    return new PowerShellExpressionDataSource();

                case DataSourceType.RunbookParameter:
                    return new RunbookParameterDataSource();

                case DataSourceType.VariableAsset:
                    return new VariableAssetDataSource();

                case DataSourceType.RetryData:
                    return new RetryDataDataSource();

                default:
                    // NotConfigured and any unlisted value give a NullDataSource instead of null,
                    // so the result is never null.
                    return new NullDataSource();
            }
        }

        /// <summary>
        /// Retrieves the data type
        /// </summary>
        /// <param name="dataSource"></param>
        /// <returns></returns>
        public static DataSourceType GetTypeCode(this IDataSource dataSource)
        {
            // Reverses CreateDataSource by testing the runtime type; for example, a new
            // VariableAssetDataSource yields VariableAsset.
            if (dataSource is ActivityOutputDataSource)
                return DataSourceType.ActivityOutput;

            if (dataSource is CertificateAssetDataSource)
                return DataSourceType.CertificateAsset;

            if (dataSource is ConnectionAssetDataSource)
                return DataSourceType.ConnectionAsset;

            if (dataSource is ConstantValueDataSource)
                return DataSourceType.ConstantValue;

            if (dataSource is CredentialAssetDataSource)
                return DataSourceType.CredentialAsset;

            if (dataSource is EmptyStringConstantValueDataSource)
                return DataSourceType.EmptyStringConstantValue;

            if (dataSource is NullConstantValueDataSource)
                return DataSourceType.NullConstantValue;

            if (dataSource is PowerShellExpressionDataSource)
                return DataSourceType.PowerShellExpression;

            if (dataSource is RunbookParameterDataSource)
                return DataSourceType.RunbookParameter;

            if (dataSource is VariableAssetDataSource)
                return DataSourceType.VariableAsset;

            if (dataSource is RetryDataDataSource)
                return DataSourceType.RetryData;

            // A null argument fails every is test and ends up here, as does any class not tested
            // above.
            return DataSourceType.NotConfigured;
        }

        public static string GetDescription(this DataSourceType value)
        {
            // Labels are for display. NotConfigured and any unlisted value share the same text,
            // and some labels differ from the enum name, such as RunbookParameter, which is shown
            // as Runbook input.
            switch (value)
            {
                case DataSourceType.NotConfigured:
                    return "Not configured";
                case DataSourceType.ActivityOutput:
                    return "Activity output";
                case DataSourceType.CertificateAsset:
                    return "Certificate asset";
                case DataSourceType.ConnectionAsset:
                    return "Connection asset";
                case DataSourceType.ConstantValue:
                    return "Constant";
                case DataSourceType.CredentialAsset:
                    return "Credential asset";
                case DataSourceType.EmptyStringConstantValue:
                    return "Empty string";
                case DataSourceType.NullConstantValue:
                    return "Null";
                case DataSourceType.RunbookParameter:
                    return "Runbook input";
                case DataSourceType.PowerShellExpression:
                    return "PowerShell expression";
                case DataSourceType.VariableAsset:
                    return "Variable asset";
                    case DataSourceType.RetryData:
                    return "Retry data";
                default:
                    return "Not configured";
            }
        }
    }
}
