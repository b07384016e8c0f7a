/*
 * Builds a view model for a given data source and lists the data source types on offer.
 */
using System.Collections.Generic;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public interface IDataSourceViewModelFactory
{
    IDataSourceViewModel CreateDataSourceViewModel(IDataSource dataSource);

    IEnumerable<DataSourceType> GetDataSources();
}
