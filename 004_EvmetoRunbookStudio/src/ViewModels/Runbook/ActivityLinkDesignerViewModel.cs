/*
 * Edits the properties of one diagram link: it copies the parent link's values into its own
 * properties, then pushes every later change back to the parent through ReactiveUI bindings.
 * Stroke colour is also bound in the other direction, and the comment text is throttled before it
 * reaches the parent's description. The parent's validation result is turned into a list of
 * failure view models for the view.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;

using DynamicData;
using DynamicData.Binding;

using EnsureThat;

using FluentValidation.Results;

using Infragistics.Controls.Charts;

using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;

using ReactiveUI;

using Color = System.Windows.Media.Color;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class ActivityLinkDesignerViewModel : GroupViewModel
    {
        /// <summary>
        /// Holds the current validation errors; its whole contents are replaced each time the
        /// validation result changes.
        /// </summary>
        private readonly SourceList<ValidationFailure> _validationFailures = new SourceList<ValidationFailure>();
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private readonly ReadOnlyObservableCollection<ValidationFailureViewModel> _errors;
        private readonly ObservableAsPropertyHelper<ValidationResult> _validationResult;
        private string _comment;
        private DiagramConnectionType _connectionType;
        private bool _isErrorLink;
        private string _label;
        private LinkType _linkType;
        private Color? _strokeColor;

        public ActivityLinkDesignerViewModel(IActivityLinkViewModel parent, IMessageService messageService) : base(messageService)
        {
            Parent = Ensure.Any.IsNotNull(parent, nameof(parent));

            DisplayName = "Properties";
            Icon = Glyphs.PropertiesLarge;

            // Values are copied before the bindings are set up because WhenAnyValue emits the
            // current value on subscription, so the first value each binding writes back matches
            // the parent's own.
            LinkType = parent.LinkType;
            // True only for the Error stream; the binding below maps it back to Error when true
            // and Output when false.
            IsErrorLink = parent.LinkStreamType == LinkStreamType.Error;

            Label = Parent.Label;
            Comment = Parent.Description;
            IsExceptionHandlingSupported = Parent.IsExceptionHandlingSupported;
            StrokeColor = Parent.StrokeColor;
            ConnectionType = parent.ConnectionType;

            // Each change to the failure list is moved to the main thread, wrapped in a
            // ValidationFailureViewModel and kept in _errors, which backs ValidationFailures.
            _validationFailures.Connect().ObserveOn(RxSchedulers.MainThreadScheduler).Transform(x => new ValidationFailureViewModel(x)).Bind(out _errors).Subscribe().DisposeWith(_cleanUp);
            this.WhenAnyValue(x => x.Parent.ValidationResult).ToProperty(this, x => x.ValidationResult, out _validationResult).DisposeWith(_cleanUp);

            this.WhenAnyValue(x => x.LinkType).BindTo(parent, x => x.LinkType);
            this.WhenAnyValue(x => x.IsErrorLink).Select(x => x ? LinkStreamType.Error : LinkStreamType.Output).BindTo(parent, x => x.LinkStreamType);
            this.WhenAnyValue(x => x.Label).BindTo(parent, x => x.Label);
            this.WhenAnyValue(x => x.StrokeColor).BindTo(parent, x => x.StrokeColor);
            // Together with the binding above, this links the colours both ways; the loop stops
            // because RaiseAndSetIfChanged does not raise a change when the value is equal.
            this.WhenAnyValue(x => x.Parent.StrokeColor).BindTo(this, x => x.StrokeColor).DisposeWith(_cleanUp);

            // Throttled so the parent's description is updated once typing pauses rather than on
            // every keystroke.
            this.WhenAnyValue(x => x.Comment).ThrottleUserInput().BindTo(parent, x => x.Description);
            this.WhenAnyValue(x => x.ConnectionType).BindTo(parent, x => x.ConnectionType);

            // Clear and AddRange run in one Edit, so subscribers get a single change set per
            // result.
            this.WhenAnyValue(x => x.ValidationResult.Errors).Subscribe(errors => _validationFailures.Edit(updater =>
            {
                updater.Clear();
                updater.AddRange(errors);
            }));
        }

        public string Comment
        {
            get => _comment;
            set => this.RaiseAndSetIfChanged(ref _comment, value);
        }

        public DiagramConnectionType ConnectionType
        {
            get => _connectionType;
            set => this.RaiseAndSetIfChanged(ref _connectionType, value);
        }

        public bool IsErrorLink
        {
            get => _isErrorLink;
            set => this.RaiseAndSetIfChanged(ref _isErrorLink, value);
        }

        /// <summary>
        /// Get-only: copied once from the parent and not bound to it.
        /// </summary>
        public bool IsExceptionHandlingSupported { get; }

        public string Label
        {
            get => _label;
            set => this.RaiseAndSetIfChanged(ref _label, value);
        }

        public LinkType LinkType
        {
            get => _linkType;
            set => this.RaiseAndSetIfChanged(ref _linkType, value);
        }

        public IActivityLinkViewModel Parent { get; }

        public Color? StrokeColor
        {
            get => _strokeColor;
            set => this.RaiseAndSetIfChanged(ref _strokeColor, value);
        }

        public ReadOnlyObservableCollection<ValidationFailureViewModel> ValidationFailures => _errors;
        public ValidationResult ValidationResult => _validationResult.Value;

        protected override void Dispose(bool disposing)
        {
            // Disposes the subscriptions gathered in _cleanUp before the base class cleans up.
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }
    }
}
