using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using System.Management.Automation;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
/// Provides a ViewModel for a <see cref="Parameter"/>, that can be displayed in the Runbook Editor.
/// </summary>
public sealed class ParameterViewModel : ReactiveObject, IParameterViewModel
{
    readonly ObservableAsPropertyHelper<IDataSourceViewModel> _designer;
    readonly ObservableAsPropertyHelper<bool> _isConfigured;
    readonly IParameterizedActivityViewModel _parent;
    readonly IViewModelFactory _viewModelFactory;
    readonly Lazy<string> _typeName;
    readonly CompositeDisposable _cleanUp = new();

    string _errorInfo = string.Empty;
    bool _hasErrors;
    DataSourceType _dataSourceType;
    string _description = string.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="ParameterViewModel" /> class.
    /// </summary>
    /// <param name="parent">The parent <see cref="IParameterizedActivityViewModel" />.</param>
    /// <param name="parameter">The hosted <see cref="Parameter" />.</param>
    /// <param name="viewModelFactory">The ViewModel factory.</param>
    public ParameterViewModel(IParameterizedActivityViewModel parent, Parameter parameter, IViewModelFactory viewModelFactory)
    {
        _parent = EnsureArg.IsNotNull(parent);
        Parameter = EnsureArg.IsNotNull(parameter);
        _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory);

        ParameterType = TypeHelper.GetUnderlyingTypeFromName(parameter.TypeName);
        _typeName = new Lazy<string>(() => TypeHelper.ParseTypeName(parameter.TypeName));

        // The return value is ignored; when no value exists, dataSource's type code decides the
        // starting DataSourceType.
        parent.TryGetParameterValue(parameter.Id, out var dataSource);
        DataSourceType = dataSource.GetTypeCode();

        // The list is built once here, so later changes to the runbook parameters do not change
        // which choices are offered.
        DataSources = ListDataSources().ToList();

        // Each change of DataSourceType builds a new designer; the Do step runs before ToProperty
        // publishes it, so Designer here is still the previous one and gets disposed before being
        // replaced.
        _designer = this
            .WhenAnyValue(x => x.DataSourceType)
            .Select(CreateDataSourceViewModel)
            .Do(_ =>
            {
                _designer?.Value?.Dispose();
            })
            .ToProperty(this, x => x.Designer)
            .DisposeWith(_cleanUp);

        // Keeps Description following whichever designer is current, including ones swapped in
        // later.
        this.WhenAnyValue(x => x.Designer.Description)
            .BindTo(this, x => x.Description)
            .DisposeWith(_cleanUp);

        // The first value is skipped because building the designer already hands its data source
        // to the parent; only later edits are written back.
        this.WhenAnyValue(x => x.Designer.DataSource)
            .Skip(1) // the setter calls the base constructor which talks to the parent
            .Subscribe(x => _parent.SetParameterValue(parameter.Id, x));

        // A NullDataSource counts as not configured, the same as having no data source at all.
        _isConfigured = this.WhenAnyValue(x => x.Designer.DataSource)
            .Select(x => x is not null and not NullDataSource)
            .ToProperty(this, x => x.IsConfigured)
            .DisposeWith(_cleanUp);

        // Both the constructor path and the Skip(1) depend on IsExpanded starting false, so the
        // parent only hears about later user changes.
        this.WhenAnyValue(x => x.IsExpanded)
            .Skip(1) // isExpanded defaults to false, so don't call back into the Parent when we set it from the constructor - wait until we're fully set up.
            .Subscribe(isExpanded => _parent.MarkExpanded(parameter, isExpanded));

        // Validation runs again every time the parent's result changes, and once at once with the
        // current result.
        this.WhenAnyValue(x => x._parent.ValidationResult)
            .Subscribe(UpdateValidation)
            .DisposeWith(_cleanUp);
    }

    /// <inheritdoc />
    public string ErrorInfo
    {
        get => _errorInfo;
        set => this.RaiseAndSetIfChanged(ref _errorInfo, value);
    }

    /// <inheritdoc />
    public bool HasErrors
    {
        get => _hasErrors;
        set => this.RaiseAndSetIfChanged(ref _hasErrors, value);
    }

    /// <summary>
    /// Gets the <see cref="Parameter" /> that this ViewModel represents.
    /// </summary>
    /// <value>The runbook parameter.</value>
    public Parameter Parameter { get; }

    /// <summary>
    /// Gets or sets the type of the data source.
    /// </summary>
    /// <value>The type of the data source.</value>
    public DataSourceType DataSourceType
    {
        get => _dataSourceType;
        set => this.RaiseAndSetIfChanged(ref _dataSourceType, value);
    }

    /// <summary>
    /// Gets the designer that is currently in use.
    /// </summary>
    public IDataSourceViewModel Designer => _designer.Value;

    /// <summary>
    /// Clears this instance.
    /// </summary>
    public void Clear()
    {
        // Setting Empty rebuilds the designer, and that new designer's data source is written back
        // to the parent.
        DataSourceType = DataSourceType.NotConfigured;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // The current designer is not covered by _cleanUp, so it is disposed here on its own.
        Designer?.Dispose();
        _cleanUp.Dispose();
    }

    /// <summary>
    /// Gets the data sources.
    /// </summary>
    /// <value>The data sources.</value>
    public IEnumerable<DataSourceType> DataSources { get; }

    /// <summary>
    /// Gets or sets the parameter description.
    /// </summary>
    /// <value>The description.</value>
    public string Description
    {
        get => _description;
        set => this.RaiseAndSetIfChanged(ref _description, value);
    }

    /// <summary>
    /// Gets the runbook-defined display name of the parameter.
    /// </summary>
    /// <value>The display name.</value>
    public string DisplayName => Parameter.DisplayName;

    /// <summary>
    /// Gets a hint about the expected parameter data, taken from the parameter description.
    /// </summary>
    public string? Hint => Parameter.Description;

    /// <summary>
    /// Gets the unique ID of this parameter.
    /// </summary>
    public string Id => Parameter.Id;

    /// <summary>
    /// Gets a value indicating whether this parameter has been configured.
    /// </summary>
    /// <value><c>True</c> if configured; otherwise, <c>false</c>.</value>
    public bool IsConfigured => _isConfigured.Value;

    /// <summary>
    /// Gets or sets a value indicating whether the ViewModel parameter is expanded.
    /// </summary>
    /// <remarks>This is used for singleton parameters, e.g. 'DelegatedCredentials'.</remarks>
    /// <value><c>True</c> if parameter is expanded; otherwise, <c>false</c>.</value>
    public bool IsExpanded { get; set => this.RaiseAndSetIfChanged(ref field, value); }

    /// <summary>
    /// Gets a value indicating whether a value is required for the parameter.
    /// </summary>
    /// <value><c>True</c> if a value is required; otherwise, <c>false</c>.</value>
    public bool IsRequired => Parameter.IsRequired;

    /// <summary>
    /// Gets the type of the activity supplies as an activity parameter.
    /// </summary>
    /// <value>The type of the parameter.</value>
    public Type ParameterType { get; }

    /// <summary>
    /// Gets the simplified name of the type of the activity parameter.
    /// </summary>
    /// <value>The simple name.</value>
    public string TypeName => _typeName.Value;

    /// <summary>
    /// Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="string" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        return DisplayName + " (" + TypeName + ")";
    }

    private IDataSource? CreateDataSource(DataSourceType dataSourceType)
    {
        // Constants start with a default that matches the type and record the parameter's full
        // type name; every other kind goes to the shared helper with no initial value.
        return dataSourceType switch
        {
            DataSourceType.ConstantValue => new ConstantValueDataSource(GetDefaultConstantValue()) { TypeName = this.ParameterType.FullName },
            _ => DataSourceTypeHelpers.CreateDataSource(dataSourceType, null),
        };
    }

    private IDataSourceViewModel CreateDataSourceViewModel(DataSourceType dataSourceType)
    {
        // An existing value is reused only when its kind matches the requested one; otherwise a
        // new data source replaces it.
        if (_parent.TryGetParameterValue(Id, out var existingValue) && existingValue.GetTypeCode() == dataSourceType)
        {
            return _viewModelFactory.CreateDataSourceViewModel(_parent.Model, Parameter, existingValue);
        }

        existingValue = CreateDataSource(dataSourceType);
        return _viewModelFactory.CreateDataSourceViewModel(_parent.Model, Parameter, existingValue);
    }

    /// <summary>
    /// Switches start as false and dates as the current UTC time; reference types start as null,
    /// and other value types use their zero value.
    /// </summary>
    private object? GetDefaultConstantValue()
    {
        if (ParameterType == typeof(SwitchParameter))
        {
            return false;
        }

        if (ParameterType == typeof(DateTime))
        {
            return DateTime.UtcNow;
        }

        if (!ParameterType.IsValueType)
        {
            // allow NULL
            return null;
        }

        return Activator.CreateInstance(ParameterType);
    }

    private bool IsConstantValueSupported()
    {
        return !Parameter.IsPassword && ParameterType.IsConstantValueDataSourceSupported();
    }

    /// <summary>
    /// For arrays the element type decides; null is offered only for reference types and only when
    /// the parameter is optional or allows null.
    /// </summary>
    private bool IsNullConstantValueSupported()
    {
        var baseType = ParameterType.IsArray
            ? ParameterType.GetElementType()
            : ParameterType;

        if (baseType is null || baseType.IsValueType)
        {
            return false;
        }

        return !Parameter.IsRequired || Parameter.AllowNull;
    }

    /// <summary>
    /// The order of the yields is the order shown to the user. Empty, expression and collection
    /// mapping are always offered; the rest depend on type and context.
    /// </summary>
    private IEnumerable<DataSourceType> ListDataSources()
    {
        yield return DataSourceType.NotConfigured;

        // Parameters typed as object get every typed source, because any of those values can be
        // assigned to them.
        if (ParameterType == typeof(PSCredential) || ParameterType == typeof(object))
        {
            yield return DataSourceType.CredentialAsset;
        }

        if (ParameterType == typeof(X509Certificate2) || ParameterType == typeof(object))
        {
            yield return DataSourceType.CertificateAsset;
        }

        if (ParameterType == typeof(Hashtable) || ParameterType == typeof(object))
        {
            yield return DataSourceType.ConnectionAsset;
        }

        if (IsConstantValueSupported())
        {
            yield return DataSourceType.ConstantValue;
        }

        if (ParameterType == typeof(string))
        {
            // Strings can be empty unless 'Mandatory' is set and the flags allow for empty strings (and null).
            if (!Parameter.IsRequired || Parameter.AllowEmptyString)
            {
                yield return DataSourceType.EmptyStringConstantValue;
            }
        }

        if (IsNullConstantValueSupported())
        {
            yield return DataSourceType.NullConstantValue;
        }

        // Offered only when the runbook declares at least one parameter.
        if (this._parent.Runbook.Parameters.Count > 0)
        {
            yield return DataSourceType.RunbookParameter;
        }

        yield return DataSourceType.PowerShellExpression;
        yield return DataSourceType.ActivityOutput;
    }

    private void UpdateValidation(ValidationResult validationResult)
    {
        // Only errors whose attempted value is this Parameter itself are shown, joined one per
        // line.
        if (_parent.TryGetParameterValue(Parameter.Id, out _))
        {
            var errors = validationResult.Errors
                .Where(x => x.AttemptedValue == Parameter)
                .ToList();

            HasErrors = errors.Count > 0;
            ErrorInfo = HasErrors ? string.Join(Environment.NewLine, errors) : string.Empty;

            return;
        }

        // Assume it's valid if it hasn't been populated yet
        if (IsRequired)
        {
            HasErrors = true;
            ErrorInfo = "You must configure all mandatory parameters.";
            return;
        }

        HasErrors = false;
        ErrorInfo = string.Empty;
    }
}
