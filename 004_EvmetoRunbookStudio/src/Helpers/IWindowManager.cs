/*
 * Shows a root model as a modal dialog with a nullable result, a popup, or a window; context and
 * settings are optional.
 */
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.Helpers
{
    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel, object? context = null, IDictionary<string, object>? settings = null);
        void ShowPopup(object rootModel, object? context = null, IDictionary<string, object>? settings = null);
        void ShowWindow(object rootModel, object? context = null, IDictionary<string, object>? settings = null);
    }
}
