namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Marks a resource collection that accepts dropped items.
    /// </summary>
    public interface IEnableDropping
    {
    }
}
