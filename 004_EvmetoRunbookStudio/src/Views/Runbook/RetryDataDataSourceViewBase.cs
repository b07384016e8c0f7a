using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

/// <summary>
/// Gives the generic ReactiveUserControl a non-generic base class for XAML to derive from.
/// </summary>
public abstract class RetryDataDataSourceViewBase : ReactiveUserControl<RetryDataDataSourceViewModel>
{
}
