namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    /// <summary>
    /// Which output stream of the source activity a link follows. Standard and Success name the
    /// same (output) stream.
    /// </summary>
    public enum LinkStreamType
    {
        Standard = 0,
        Success = Standard,
        Error = 1,
    }
}
