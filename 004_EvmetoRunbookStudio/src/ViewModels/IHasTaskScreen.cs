/*
 * Declares a contract for types that expose a read-write selected group index.
 */
namespace Evmeto.RunbookStudio.ViewModels
{
    public interface IHasTaskScreen
    {
        /// <summary>
        /// No range or default is imposed here; implementors decide both.
        /// </summary>
        int SelectedGroupIndex { get; set; }
    }
}
