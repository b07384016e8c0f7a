/*
 * Kinds of data source, each with a Description label, where NotConfigured is 0 and therefore the
 * default. Every value except NotConfigured shares its name with a data source type visited by
 * IDataSourceVisitor.
 */
using System.ComponentModel;

namespace Evmeto.RunbookStudio.Shared.Models
{
    public enum DataSourceType
    {
        [Description("Not configured")]
        NotConfigured,
        [Description("Activity output")]
        ActivityOutput,
        [Description("Certificate asset")]
        CertificateAsset,
        [Description("Connection asset")]
        ConnectionAsset,
        [Description("Constant")]
        ConstantValue,
        [Description("Credential asset")]
        CredentialAsset,
        [Description("Empty string")]
        EmptyStringConstantValue,
        [Description("Null")]
        NullConstantValue,
        [Description("Runbook input")]
        RunbookParameter,
        [Description("PowerShell expression")]
        PowerShellExpression,
        [Description("Variable asset")]
        VariableAsset,
        [Description("Retry data")]
        RetryData,
    }
}
