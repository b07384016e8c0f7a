/*
 * Edits the retry loop of a loopable activity: the on/off switch, the delay between attempts, and
 * an exit condition that is either typed as code or built in a dialog. The constructor copies the
 * parent's current values in, then wires reactive subscriptions that write each later change back
 * to the parent. Each change to the exit condition hands the parent a new ConditionalExpression
 * instance. Typed code is throttled and ignored while a graphical condition is active, and Reset
 * clears that flag so typing takes over again.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Input;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public class RetryBehaviorViewModel : GroupViewModel
{
    private readonly IDialogService _dialogService;
    private readonly IFileService _fileService;
    private readonly ILoopableActivityViewModel _parent;
    private ConditionalExpression _exitCondition;
    private string _codeCondition;
    private bool _isGraphicalCondition;
    private bool _isLoopEnabled;
    private int _loopDelayAmount;
    private string _loopDelayUnits;

    public RetryBehaviorViewModel(ILoopableActivityViewModel parent,
                                  IDialogService dialogService,
                                  IFileService fileService,
                                  IMessageService messageService)
        : base(messageService, "Retry Behavior")
    {
        _parent = Ensure.Any.IsNotNull(parent, nameof(parent));
        _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));

        Icon = Glyphs.RetryLarge;
        _exitCondition = parent.ExitCondition;

        // A condition counts as graphical when the parent's exit condition carries a builder
        // model, and this flag gates the code-typing subscription below.
        IsGraphicalCondition = _exitCondition.GraphicalCondition is not null;
        IsLoopEnabled = parent.IsLoopEnabled;
        CodeCondition = _exitCondition.Expression;

        // Reset and the condition builder can run only while looping is enabled, but Insert and
        // CopyToClipboard have no such gate.
        var canExecuteCommands = this.WhenAnyValue(x => x.IsLoopEnabled);
        Reset = ReactiveCommand.Create(OnReset, canExecuteCommands);
        ShowConditionBuilder = ReactiveCommand.Create(OnShowConditionBuilder, canExecuteCommands);
        Insert = ReactiveCommand.Create<string>(OnInsert);
        CopyToClipboard = ReactiveCommand.Create<string>(fileService.CopyTextToClipboard);

        // Whole minutes are shown in minutes and anything else in seconds. For example, 120 s
        // becomes 2 Minutes, 90 s stays 90 Seconds, and 0 s shows as 0 Seconds; fractional seconds
        // are cut off by the int cast.
        var totalSeconds = (int)parent.LoopDelay.TotalSeconds;
        if (totalSeconds != 0 && totalSeconds % 60 == 0)
        {
            LoopDelayAmount = (int)parent.LoopDelay.TotalMinutes;
            LoopDelayUnits = "Minutes";
        }
        else
        {
            LoopDelayAmount = (int)parent.LoopDelay.TotalSeconds;
            LoopDelayUnits = "Seconds";
        }

        // Skip(1) drops the value set during construction, so loading does not rewrite the
        // parent's condition. The Where runs after the throttle, so it checks the flag as it
        // stands when the pause ends.
        this.WhenAnyValue(x => x.CodeCondition)
            .Skip(1)
            .ThrottleUserInput()
            .Where(_ => !IsGraphicalCondition)
            .Subscribe(OnCodeExpressionChanged);

        // Skip(1) ignores the constructor's assignment, so only later toggles rebuild the
        // condition.
        this.WhenAnyValue(x => x.IsLoopEnabled)
            .Skip(1)
            .Subscribe(OnLoopEnabled);

        // Unlike the subscriptions above, this does not skip the first value, so the parent's
        // LoopDelay is reassigned at construction with the value rebuilt from the amount and
        // units.
        this.WhenAny(x => x.LoopDelayAmount, y => y.LoopDelayUnits, (_, _) => LoopDelay)
            .BindTo(parent, x => x.LoopDelay);
    }

    public string CodeCondition
    {
        get => _codeCondition;
        set => this.RaiseAndSetIfChanged(ref _codeCondition, value);
    }

    public ReactiveCommand<string, Unit> CopyToClipboard { get; }

    public ReactiveCommand<string, Unit> Insert { get; }

    public bool IsGraphicalCondition
    {
        get => _isGraphicalCondition;
        set => this.RaiseAndSetIfChanged(ref _isGraphicalCondition, value);
    }

    public bool IsLoopEnabled
    {
        get => _isLoopEnabled;
        set => this.RaiseAndSetIfChanged(ref _isLoopEnabled, value);
    }

    public int LoopDelayAmount
    {
        get => _loopDelayAmount;
        set => this.RaiseAndSetIfChanged(ref _loopDelayAmount, value);
    }

    public string LoopDelayUnits
    {
        get => _loopDelayUnits;
        set => this.RaiseAndSetIfChanged(ref _loopDelayUnits, value);
    }

    public ReactiveCommand<Unit, Unit> Reset { get; }

    public ReactiveCommand<Unit, Unit> ShowConditionBuilder { get; }

    /// <summary>
    /// Any unit text other than "Seconds", compared case-insensitively, is read as minutes.
    /// </summary>
    private TimeSpan LoopDelay => LoopDelayUnits.Equals("Seconds", StringComparison.InvariantCultureIgnoreCase)
                                                       ? TimeSpan.FromSeconds(LoopDelayAmount)
                                                       : TimeSpan.FromMinutes(LoopDelayAmount);
    
    public void OnLoopEnabled(bool isEnabled)
    {
        // Builds a new condition from the current one with only IsEnabled set explicitly, then
        // hands it to the parent.
        _exitCondition = new ConditionalExpression(_exitCondition) { IsEnabled = isEnabled };
        _parent.ExitCondition = _exitCondition;
    }

    private void OnCodeExpressionChanged(string expression)
    {
        // A typed expression builds a fresh, enabled condition from the text alone.
        _exitCondition = new ConditionalExpression(expression, isEnabled: true);
        _parent.ExitCondition = _exitCondition;
    }

    private void OnInsert(string value)
    {
        // Copy the snippet to the clipboard,
        // save the current clipboard text so we can return it when we're done,
        // paste.
        var currentClipboardValue = _fileService.GetClipboardText();
        _fileService.CopyTextToClipboard(value);

        // With a null target, the routed Paste command goes to the element with keyboard focus, so
        // the snippet lands at the caret of the focused editor.
        ApplicationCommands.Paste.Execute(null, null);
        _fileService.CopyTextToClipboard(currentClipboardValue);
    }

    private void OnReset()
    {
        // The empty text reaches the code subscription after the throttle, by which time the flag
        // below is false, so the parent ends up with an empty, enabled condition.
        CodeCondition = string.Empty;
        IsGraphicalCondition = false;
    }

    private void OnShowConditionBuilder()
    {
        // Reopens the builder on the existing graphical model, or on a blank comparison when the
        // condition is code or empty. A cancelled dialog returns no value and leaves everything
        // unchanged.
        var condition = _exitCondition.GraphicalCondition ?? new GraphicalComparisonCondition();
        var model = _dialogService.ShowExitConditionBuilder(_parent, condition);
        if (!model.HasValue)
            return;

        // The flag is raised before CodeCondition changes, so the code subscription drops the
        // generated text instead of replacing this graphical condition with a plain one.
        IsGraphicalCondition = true;
        string conditionExpression = PowerShellConditionGenerator.Generate(model.Value);
        _exitCondition = new ConditionalExpression
        {
            GraphicalCondition = model.Value,
            Expression = conditionExpression,
            IsEnabled = true
        };

        _parent.ExitCondition = _exitCondition;
        CodeCondition = conditionExpression;
    }
}
