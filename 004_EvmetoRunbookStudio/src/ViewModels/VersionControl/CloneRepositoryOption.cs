/*
 * Pairs a display name and optional image with a repository selector view model. The view model is
 * built from the supplied factory only when ViewModel is first read, so an option that is never
 * chosen never creates one.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "ViewModel is disposed when the option is disposed")]
public sealed class CloneRepositoryOption : IDisposable
{
    private readonly Lazy<IRepositorySelectorViewModel> _viewModel;

    public CloneRepositoryOption(Func<IRepositorySelectorViewModel> factory)
    {
        _viewModel = new Lazy<IRepositorySelectorViewModel>(factory);
        Name = string.Empty;
    }

    public Uri? ImageUri { get; set; }

    public string Name { get; set; }

    public IRepositorySelectorViewModel ViewModel => _viewModel.Value;

    public void Dispose()
    {
        // Only a view model that was actually created gets disposed; reading Value here would
        // otherwise run the factory just to dispose its result.
        if (_viewModel.IsValueCreated)
        {
            _viewModel.Value.Dispose();
        }
    }
}
