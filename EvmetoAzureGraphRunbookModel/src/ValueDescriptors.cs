/*
 * Value descriptors say where a value comes from: a constant, a PowerShell expression, an earlier
 * activity's output, an Automation asset or a runbook parameter. Every property is get-only and
 * set by the constructor. Each class hands itself to the matching IValueDescriptorVisitor.Visit
 * overload, so code that handles descriptors goes through a visitor rather than type tests. Only
 * constants use TypedValueConverter, which keeps their .NET type across writing and reading.
 */
using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
using Evmeto.Azure.GraphRunbook.Model.Serialization;
using Newtonsoft.Json;

namespace Evmeto.Azure.GraphRunbook.Model
{
    /// <summary>
    /// A fixed value, kept with its .NET type.
    /// </summary>
    public class ConstantValueDescriptor : IConstantValueDescriptor
    {
        /// <summary>
        /// This is the only constructor, so the reader builds a constant through it and passes the
        /// stored Value as value.
        /// </summary>
        public ConstantValueDescriptor(object value)
        {
            Value = value;
        }

        [JsonConverter(typeof(TypedValueConverter))]
        public object Value { get; }

        /// <summary>
        /// Subclasses inherit this Accept, so empty-string and null constants reach the same Visit
        /// overload as any other constant. A visitor tells them apart only by their type or by
        /// Value.
        /// </summary>
        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// The empty string, told apart from no value.
    /// </summary>
    public sealed class EmptyStringConstantValueDescriptor : ConstantValueDescriptor
    {
        public EmptyStringConstantValueDescriptor()
            : base(string.Empty)
        {
        }
    }

    /// <summary>
    /// An explicit $null.
    /// </summary>
    public sealed class NullConstantValueDescriptor : ConstantValueDescriptor
    {
        public NullConstantValueDescriptor()
            : base(null)
        {
        }
    }

    /// <summary>
    /// Holds PowerShell expression text as given; nothing here parses or checks it.
    /// </summary>
    public sealed class PowerShellExpressionValueDescriptor : IPowerShellExpressionValueDescriptor
    {
        public PowerShellExpressionValueDescriptor(string expression)
        {
            Expression = expression;
        }

        public string Expression { get; }

        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// The output of an earlier activity, or a property of it reached through FieldPath.
    /// </summary>
    public sealed class ActivityOutputValueDescriptor : IActivityOutputValueDescriptor
    {
        /// <summary>
        /// A null fieldPath stands for the whole output. The array is kept as passed, not copied,
        /// so later changes to it show through FieldPath.
        /// </summary>
        public ActivityOutputValueDescriptor(string activityName, string[] fieldPath = null)
        {
            ActivityName = activityName;
            FieldPath = fieldPath;
        }

        public string ActivityName { get; }

        public string[] FieldPath { get; }

        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Holds only the name of an Automation variable asset, not its value.
    /// </summary>
    public sealed class AutomationVariableValueDescriptor : IAutomationVariableValueDescriptor
    {
        public AutomationVariableValueDescriptor(string variableName)
        {
            VariableName = variableName;
        }

        public string VariableName { get; }

        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Holds only the name of an Automation certificate asset.
    /// </summary>
    public sealed class AutomationCertificateValueDescriptor : IAutomationCertificateValueDescriptor
    {
        public AutomationCertificateValueDescriptor(string certificateName)
        {
            CertificateName = certificateName;
        }

        public string CertificateName { get; }

        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Holds only the name of an Automation credential asset.
    /// </summary>
    public sealed class AutomationCredentialValueDescriptor : IAutomationCredentialValueDescriptor
    {
        public AutomationCredentialValueDescriptor(string credentialName)
        {
            CredentialName = credentialName;
        }

        public string CredentialName { get; }

        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Holds only the name of an Automation connection asset.
    /// </summary>
    public sealed class AutomationConnectionValueDescriptor : IAutomationConnectionValueDescriptor
    {
        public AutomationConnectionValueDescriptor(string connectionName)
        {
            ConnectionName = connectionName;
        }

        public string ConnectionName { get; }

        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// The value of one of the runbook's own input parameters.
    /// </summary>
    public sealed class RunbookParameterValueDescriptor : IRunbookParameterValueDescriptor
    {
        public RunbookParameterValueDescriptor(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }

        public void Accept(IValueDescriptorVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
