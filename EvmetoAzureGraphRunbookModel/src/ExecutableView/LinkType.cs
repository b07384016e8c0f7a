namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    /// <summary>
    /// How a link passes control from its source activity to its destination.
    /// </summary>
    public enum LinkType
    {
        Standard,
        IfOutcomeIsTrue,
        Control,
    }
}
