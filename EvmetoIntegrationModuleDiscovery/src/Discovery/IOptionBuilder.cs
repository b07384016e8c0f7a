namespace Evmeto.IntegrationModule.Discovery
{
    /// <summary>
    /// Edits the option just added; WithOption adds the next one to the same parameter or filter.
    /// </summary>
    public interface IOptionBuilder
    {
        IOptionBuilder WithDisplayName(string displayName);

        IOptionBuilder WithOption(object value);
    }
}
