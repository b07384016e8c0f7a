using EnsureThat;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Validators.Runbook;
using FluentValidation.Results;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
/// Provides a ViewModel for a <see cref="Shared.Models.PowerShellExpressionDataSource" />.
/// </summary>
public class PowerShellExpressionDataSourceViewModel : DataSourceViewModelBase<PowerShellExpressionDataSource>
{
    /// <summary>
    /// One shared validator serves every instance.
    /// </summary>
    static readonly PowerShellExpressionDataSourceValidator Validator = new();

    string _code;

    /// <summary>
    /// Initializes a new instance of the <see cref="PowerShellExpressionDataSourceViewModel" /> class.
    /// </summary>
    /// <param name="dataSource">The data source.</param>
    /// <param name="runbookElement">The runbook element this ViewModel is attached to.</param>
    /// <param name="fileService">The file service.</param>
    /// <param name="messageService">The message service.</param>
    public PowerShellExpressionDataSourceViewModel(PowerShellExpressionDataSource dataSource, RunbookElement runbookElement, IFileService fileService, IMessageService messageService)
        : base(dataSource, messageService)
    {
        Ensure.Any.IsNotNull(runbookElement);
        Ensure.Any.IsNotNull(fileService);

        // Set before the subscription below, and that first value is dropped by Skip(1), so
        // opening the editor never replaces the data source.
        Code = DataSource.Expression;

        var menuBuilder = new PowerShellMenuBuilder(runbookElement, fileService);
        ContextMenu = menuBuilder.BuildContextMenu();

        // Throttling means a fresh data source is made only after 250 ms with no typing, and it is
        // delivered on the main thread so that assigning DataSource happens on the UI thread.
        this.WhenAnyValue(x => x.Code)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250), RxSchedulers.MainThreadScheduler)
            .Subscribe(x =>
            {
                DataSource = new PowerShellExpressionDataSource(x);
            });
    }

    /// <summary>
    /// Gets or sets the code that is executed when the expression is evaluated.
    /// </summary>
    /// <value>The code.</value>
    public string Code { get => _code; set => this.RaiseAndSetIfChanged(ref _code, value); }

    /// <summary>
    /// Gets the context menu of useful actions for the <see cref="Code" />.
    /// </summary>
    /// <value>The context menu.</value>
    public XamContextMenu ContextMenu { get; }

    /// <inheritdoc />
    protected override ValidationResult DoValidate()
    {
        // The data source is validated, not Code, so text typed during the throttle window is not
        // yet included.
        return Validator.Validate(DataSource);
    }
}
