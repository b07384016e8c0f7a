/*
 * Edits an ActivityOutputDataSource that reads output from one of the ancestor activities passed
 * in. The selected activity decides which path designer is shown. Choosing another activity
 * rebuilds the designer and replaces the data source with one naming that activity and its first
 * declared output type. Each result the designer produces replaces the data source again, this
 * time with the chosen path and type. Validation runs a shared static validator against the
 * current data source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Validators.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public class ActivityOutputDataSourceViewModel : DataSourceViewModelBase<ActivityOutputDataSource>
{
    private static readonly ActivityOutputDataSourceValidator Validator = new();
    private readonly List<Activity> _activities;
    private readonly Activity _activity;
    private readonly IViewModelFactory _viewModelFactory;
    private readonly CompositeDisposable _cleanUp = new();
    private IInvocationActivityOutputPathViewModel _outputPathDesigner;
    private Activity _selectedActivity;

    public ActivityOutputDataSourceViewModel(
        ActivityOutputDataSource dataSource,
        Activity activity,
        IEnumerable<Activity> ancestors,
        IMessageService messageService,
        IViewModelFactory viewModelFactory)
        : base(dataSource, messageService)
    {
        _activity = Ensure.Any.IsNotNull(activity, nameof(activity));
        _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

        _activities = Ensure.Any.IsNotNull(ancestors).ToList();
        // This is null when the stored activity name matches no ancestor, and the output path
        // designer is then null too.
        SelectedActivity = _activities.FirstOrDefault(x => x.Name == DataSource.ActivityName);

        // Built from the stored path before the subscriptions exist, so a loaded path is shown
        // without being written back.
        OutputPathDesigner = CreateOutputPathDesigner(DataSource.Path);

        // Skip(1) keeps the initial selection from replacing the loaded data source, which would
        // drop its path.
        this.WhenAnyValue(x => x.SelectedActivity)
            .Skip(1)
            .Subscribe(OnActivityChanged);

        // Because the property path runs through OutputPathDesigner, results from a newly created
        // designer are picked up; results without a value are ignored.
        this.WhenAnyValue(x => x.OutputPathDesigner.Result)
            .Where(x => x.HasValue)
            .Select(x => x.Value)
            .Subscribe(OnPathChanged)
            .DisposeWith(_cleanUp);
    }

    public IEnumerable<Activity> Activities => _activities;

    public IInvocationActivityOutputPathViewModel OutputPathDesigner
    {
        get => _outputPathDesigner;
        set => this.RaiseAndSetIfChanged(ref _outputPathDesigner, value);
    }

    public Activity SelectedActivity
    {
        get => _selectedActivity;
        set { this.RaiseAndSetIfChanged(ref _selectedActivity, value); }
    }

    protected override void Dispose(bool isDisposing)
    {
        _cleanUp.Dispose();
        base.Dispose(isDisposing);
    }

    protected override ValidationResult DoValidate()
    {
        return Validator.Validate(DataSource);
    }

    /// <summary>
    /// With no selected activity, the result is null. If this activity has no pipeline from the
    /// selected one, a free-text user-defined path editor is returned; otherwise the factory builds
    /// a designer for the selected activity's outputs. The path defaults to empty.
    /// </summary>
    private IInvocationActivityOutputPathViewModel CreateOutputPathDesigner(string path = null)
    {
        if (SelectedActivity == null)
        {
            return null;
        }

        path ??= string.Empty;

        if (!_activity.HasPipelineFrom(SelectedActivity))
        {
            return new UserDefinedOutputPathViewModel(path);
        }

        return _viewModelFactory.CreateActivityOutputDataSourcePathViewModel(SelectedActivity, path);
    }

    private void OnActivityChanged(Activity activity)
    {
        // Called without a path, so the new designer starts empty for the newly chosen activity.
        OutputPathDesigner = CreateOutputPathDesigner();

        switch (activity)
        {
            case SmartActivity smartActivity:
                // A smart activity falls back to an empty type name, while a command activity's
                // type stays null when it declares no output types.
                var type = smartActivity.Design.OutputTypes.FirstOrDefault() ?? string.Empty;
                DataSource = new ActivityOutputDataSource(smartActivity.Name) { TypeName = type };
                break;

            case CommandActivity commandActivity:
                var outputType = commandActivity.ActivityType.OutputTypes.FirstOrDefault();
                DataSource = new ActivityOutputDataSource(activity.Name) { TypeName = outputType };
                break;

            // Clearing the selection leaves the current data source as it was.
            case null:
                break;

            default:
                DataSource = new ActivityOutputDataSource(activity.Name);
                break;
        }
    }

    private void OnPathChanged(OutputPathInfo outputPath)
    {
        if (SelectedActivity == null)
        {
            return;
        }

        // A new instance replaces the data source rather than being updated in place, so the base
        // class sees the data source assignment each time.
        DataSource = new ActivityOutputDataSource(SelectedActivity.Name)
        {
            Path = outputPath.Path,
            TypeName = outputPath.TypeName
        };
    }
}
