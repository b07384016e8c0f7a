using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using EnsureThat;
using Infragistics.Controls.Menus;
using ReactiveUI;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using DynamicData.Kernel;
using IGraphicalCondition = Evmeto.RunbookStudio.Shared.Models.IGraphicalCondition;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// ViewModel for an activity link condition
    /// </summary>
    public class ActivityLinkConditionViewModel : GroupViewModel
    {
        /// <summary>
        /// Shows a link condition and keeps the parent link's condition in step with the switch,
        /// the typed expression and the graphical editor.
        /// </summary>
        private bool isConditionEnabled;
        private bool isGraphicalCondition;
        private string powerShellExpression;

        private readonly PowerShellMenuBuilder _menuBuilder;
        private readonly IActivityLinkViewModel _parent;
        private readonly IDialogService _dialogService;
        private readonly IFileService _fileService;

        private ConditionalExpression _conditionalExpression;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityLinkConditionViewModel"/> class.
        /// </summary>
        /// <param name="parent">Parent activity link</param>
        /// <param name="dialogService">Dialog service</param>
        /// <param name="fileService">File service</param>
        /// <param name="messageService">Message service</param>
        public ActivityLinkConditionViewModel(
            IActivityLinkViewModel parent,
            IDialogService dialogService,
            IFileService fileService,
            IMessageService messageService)
            : base(messageService, "Condition")
        {
            this._dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            this._parent = Ensure.Any.IsNotNull(parent, nameof(parent));
            this._fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));

            this._menuBuilder = new PowerShellMenuBuilder(this._parent.Model, this._fileService);

            this.Icon = Glyphs.LinkLarge;

            // The current condition is held as a snapshot; each change replaces it and writes it
            // back to the parent link.
            this._conditionalExpression = parent.Condition;

            this.PowerShellExpression = this._conditionalExpression.Expression;
            this.IsConditionEnabled = this._conditionalExpression.IsEnabled;

            // A condition counts as graphical only when it carries a graphical condition.
            this.IsGraphicalCondition = this._conditionalExpression.GraphicalCondition != null;

            // Editing and resetting are allowed only while the condition is enabled.
            IObservable<bool> canUpdateCondition = this.WhenAnyValue(x => x.IsConditionEnabled);

            this.ShowConditionEditor = ReactiveCommand.Create(this.OnShowConditionEditor, canUpdateCondition);
            this.Reset = ReactiveCommand.Create(this.OnReset, canUpdateCondition);

            // Skip(1) ignores the initial value set above; typing is throttled and ignored while
            // the condition is graphical, so generated code is not written back as a plain
            // expression.
            this.WhenAnyValue(x => x.PowerShellExpression)
                .Skip(1)
                .ThrottleUserInput()
                .Where(_ => !this.IsGraphicalCondition)
                .Subscribe(this.OnPowerShellConditionChanged);

            // Skip(1) avoids writing the condition back for the value loaded from the link.
            this.WhenAnyValue(x => x.IsConditionEnabled)
                .Skip(1)
                .Subscribe(this.OnConditionEnabled);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the condition is enabled.
        /// If disabled, the condition is not checked, so the
        /// activity link is always valid.
        /// </summary>
        public bool IsConditionEnabled
        {
            get { return this.isConditionEnabled; }
            set { this.RaiseAndSetIfChanged(ref this.isConditionEnabled, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the condition was created using the graphical editor
        /// or created manually by the user using PowerShell language
        /// </summary>
        public bool IsGraphicalCondition
        {
            get { return this.isGraphicalCondition; }
            set { this.RaiseAndSetIfChanged(ref this.isGraphicalCondition, value); }
        }

        /// <summary>
        /// Gets the PowerShell expression representing the condition.
        /// </summary>
        public string PowerShellExpression
        {
            get { return this.powerShellExpression; }
            set { this.RaiseAndSetIfChanged(ref this.powerShellExpression, value); }
        }

        /// <summary>
        /// Gets a command that resets the condition
        /// </summary>
        public ReactiveCommand<Unit, Unit> Reset { get; }

        /// <summary>
        /// Gets a command that shows the graphical condition editor
        /// </summary>
        public ReactiveCommand<Unit, Unit> ShowConditionEditor { get; }

        /// <summary>
        /// Update the context menu according to the state of the activity link condition
        /// </summary>
        /// <param name="contextMenu">Context menu</param>
        public void UpdateContextMenu(XamContextMenu contextMenu)
        {
            // The menu is filled only while the condition is enabled.
            if (this.IsConditionEnabled)
            {
                this._menuBuilder.BuildContextMenu(contextMenu);
            }
        }

        protected override void Dispose(bool disposing)
        {
            this._menuBuilder?.Dispose();
            base.Dispose(disposing);
        }

        private void OnConditionEnabled(bool isEnabled)
        {
            // Copies the existing condition so only the enabled flag changes.
            this._conditionalExpression = new ConditionalExpression(this._conditionalExpression)
            {
                IsEnabled = isEnabled
            };

            this._parent.Condition = this._conditionalExpression;
        }

        private void OnPowerShellConditionChanged(string code)
        {
            // A typed expression replaces the whole condition, dropping any graphical condition
            // and re-enabling it.
            this._conditionalExpression = new ConditionalExpression(code, isEnabled: true);
            this._parent.Condition = this._conditionalExpression;
        }

        private void OnReset()
        {
            // Cleared first so the expression change below is not filtered out as graphical.
            this.IsGraphicalCondition = false;
            this.PowerShellExpression = string.Empty;

            this._conditionalExpression = new ConditionalExpression
            {
                IsEnabled = true
            };

            this._parent.Condition = this._conditionalExpression;
        }

        private void OnShowConditionEditor()
        {
            // A new empty comparison is offered when the condition has no graphical part yet.
            IGraphicalCondition graphicalCondition = this._conditionalExpression.GraphicalCondition ?? new GraphicalComparisonCondition();

            Optional<IGraphicalCondition> value = this._dialogService.ShowActivityLinkConditionBuilder(
                this._parent,
                graphicalCondition);

            // Cancelling, or saving an empty condition, leaves the current condition unchanged.
            if (!value.HasValue)
            {
                return;
            }

            // Set before the expression below so the throttled typed-expression handler ignores
            // the generated code.
            this.IsGraphicalCondition = true;

            string code = PowerShellConditionGenerator.Generate(value.Value);

            this._conditionalExpression = new ConditionalExpression
            {
                GraphicalCondition = value.Value,
                Expression = code,
                IsEnabled = true,
            };

            this._parent.Condition = this._conditionalExpression;
            this.PowerShellExpression = code;
        }
    }
}
