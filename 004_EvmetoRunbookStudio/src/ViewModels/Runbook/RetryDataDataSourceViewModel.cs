/*
 * Lets the user pick which retry statistic a data source supplies, and rebuilds the underlying
 * RetryDataDataSource with the matching value type name for each new choice.
 */
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;
using System;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class RetryDataDataSourceViewModel : DataSourceViewModelBase<RetryDataDataSource>
    {
        private RetryDataType _retryType;

        public RetryDataDataSourceViewModel(RetryDataDataSource dataSource, IMessageService messageService) :
            base(dataSource, messageService)
        {
            RetryType = dataSource.RetryDataType;
            // Skip(1) ignores the assignment above, so opening an existing source never replaces
            // it.
            this.WhenAnyValue(x => x.RetryType).Skip(1).Subscribe(OnRetryPropertyChanged);
        }

        public RetryDataType RetryType
        {
            get => _retryType;
            set => this.RaiseAndSetIfChanged(ref _retryType, value);
        }

        private void OnRetryPropertyChanged(RetryDataType retryType)
        {
            // OutputCount and NumberOfAttempts map to Int32 and TotalDuration to TimeSpan; any other
            // value keeps the current source.
            this.DataSource = retryType switch
            {
                RetryDataType.OutputCount => new RetryDataDataSource(RetryDataType.OutputCount, typeof(Int32).FullName!),
                RetryDataType.TotalDuration => new RetryDataDataSource(RetryDataType.TotalDuration, typeof(TimeSpan).FullName!),
                RetryDataType.NumberOfAttempts => new RetryDataDataSource(RetryDataType.NumberOfAttempts, typeof(Int32).FullName!),
                _ => DataSource
            };
        }
    }
}
