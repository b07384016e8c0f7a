namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    /// <summary>
    /// Where an activity parameter takes its value from.
    /// </summary>
    public interface IValueDescriptor
    {
        void Accept(IValueDescriptorVisitor visitor);
    }

    public interface IConstantValueDescriptor : IValueDescriptor
    {
        object Value { get; }
    }

    public interface IPowerShellExpressionValueDescriptor : IValueDescriptor
    {
        string Expression { get; }
    }

    public interface IActivityOutputValueDescriptor : IValueDescriptor
    {
        string ActivityName { get; }

        /// <summary>
        /// Property path into the output, one name per segment; null for the whole output.
        /// </summary>
        string[] FieldPath { get; }
    }

    public interface IAutomationVariableValueDescriptor : IValueDescriptor
    {
        string VariableName { get; }
    }

    public interface IAutomationCertificateValueDescriptor : IValueDescriptor
    {
        string CertificateName { get; }
    }

    public interface IAutomationCredentialValueDescriptor : IValueDescriptor
    {
        string CredentialName { get; }
    }

    public interface IAutomationConnectionValueDescriptor : IValueDescriptor
    {
        string ConnectionName { get; }
    }

    public interface IRunbookParameterValueDescriptor : IValueDescriptor
    {
        string ParameterName { get; }
    }
}
