namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    /// <summary>
    /// One Visit per value descriptor kind; null and empty-string constants arrive as constants.
    /// </summary>
    public interface IValueDescriptorVisitor
    {
        void Visit(IConstantValueDescriptor valueDescriptor);

        void Visit(IPowerShellExpressionValueDescriptor valueDescriptor);

        void Visit(IActivityOutputValueDescriptor valueDescriptor);

        void Visit(IAutomationVariableValueDescriptor valueDescriptor);

        void Visit(IAutomationCertificateValueDescriptor valueDescriptor);

        void Visit(IAutomationCredentialValueDescriptor valueDescriptor);

        void Visit(IAutomationConnectionValueDescriptor valueDescriptor);

        void Visit(IRunbookParameterValueDescriptor valueDescriptor);
    }
}
