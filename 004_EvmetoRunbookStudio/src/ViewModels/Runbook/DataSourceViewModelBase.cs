/*
 * Base for data source editors. Replacing DataSource through the protected setter drives two
 * things: Description, via FormatDescription, and ValidationResult, via the overridable
 * DoValidate.
 */
using System;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

using System.Reactive.Linq;
using EnsureThat;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public abstract class DataSourceViewModelBase<T> : ViewModelBase, IDataSourceViewModel
        where T : class, IDataSource
    {
        private readonly ObservableAsPropertyHelper<string> _description;
        private T _dataSource;
        private ValidationResult _validationResult = new ValidationResult();

        protected DataSourceViewModelBase(T dataSource, IMessageService messageService)
            : base(messageService)
        {
            _dataSource = EnsureArg.IsNotNull(dataSource);

            // With deferSubscription, FormatDescription is not called until Description is first
            // read.
            _description = this.WhenAnyValue(x => x.DataSource)
                                .Select(_ => FormatDescription())
                                .ToProperty(this, x => x.Description, deferSubscription: true);

            // This fires immediately, so a DoValidate override runs during the base constructor,
            // before the derived constructor body.
            this.WhenAnyValue(x => x.DataSource)
                .Subscribe(_ => Validate());
        }

        /// <summary>
        /// Gets or sets the data source model.
        /// </summary>
        /// <value>The data source.</value>
        public T DataSource
        {
            get => _dataSource;
            protected set => this.RaiseAndSetIfChanged(ref _dataSource, value);
        }

        /// <summary>
        /// Exposes the typed DataSource through the non-generic interface.
        /// </summary>
        IDataSource IDataSourceViewModel.DataSource => DataSource;

        /// <summary>
        ///     Gets the object that holds the result of this object's validation.
        /// </summary>
        public ValidationResult ValidationResult
        {
            get => _validationResult;
            protected set => this.RaiseAndSetIfChanged(ref _validationResult, value);
        }

        /// <summary>Gets the description.</summary>
        public string Description => _description.Value;

        public override string ToString() => DataSource.ToString() ?? string.Empty;

        /// <summary>
        /// Validates the current data source.
        /// </summary>
        public void Validate()
        {
            ValidationResult = DoValidate();
        }

        /// <summary>
        /// The default is an empty result, which has no errors.
        /// </summary>
        protected virtual ValidationResult DoValidate() => new ValidationResult();

        protected virtual string FormatDescription() => DataSource.ToString() ?? string.Empty;
    }
}
