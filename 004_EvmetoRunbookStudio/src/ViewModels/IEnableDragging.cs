namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Marks a resource that can be dragged from the cloud tree.
    /// </summary>
    public interface IEnableDragging
    {
    }
}
