using System.Windows;

using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;

using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

/// <summary>
/// Need a separate abstract generic parent class to use with XAML
/// </summary>
public abstract class GraphicalRunbookViewBase : ReactiveUserControl<GraphicalRunbookViewModel>
{
    /// <summary>
    /// Empty protected constructor; this class exists only so XAML can derive from a non-generic
    /// type.
    /// </summary>
    protected GraphicalRunbookViewBase()
    {
    }
}
