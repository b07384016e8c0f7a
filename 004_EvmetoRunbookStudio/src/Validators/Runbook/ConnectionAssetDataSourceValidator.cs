using FluentValidation;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Validators.Runbook;

public class ConnectionAssetDataSourceValidator : AbstractValidator<ConnectionAssetDataSource>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectionAssetDataSourceValidator" /> class.
    /// </summary>
    public ConnectionAssetDataSourceValidator()
    {
        // An empty connection name means no connection asset was chosen.
        RuleFor(x => x.ConnectionName)
            .NotEmpty().WithMessage("You must specify a connection asset.");
    }
}
