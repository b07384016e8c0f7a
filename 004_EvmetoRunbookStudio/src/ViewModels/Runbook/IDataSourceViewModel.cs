/*
 * Wraps an IDataSource with a description, a validation result and disposal.
 */
using System;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IDataSourceViewModel : IHasValidationResult, IDisposable
{
    IDataSource DataSource { get; }
    string Description { get; }
}
