/*
 * View models for a runbook job's streams and parameters. RunbookJobOutputViewModel listens to a
 * keyed cache of job streams and appends each added stream as a coloured run to one rich text
 * document; any removal replaces it with a fresh empty document. RunbookJobParameterViewModel
 * resolves a parameter's type from its type name, seeds a value and mirrors an external validation
 * observable, and RunbookJobParameterTemplateSelector picks its editor template from that type.
 * RunbookJobStreamsViewModel feeds one shared, batched connection to the cache into a filtered,
 * sorted display list and four per-type counters, and opens it only after every subscriber is
 * attached.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation.Results;
using Infragistics.Documents.RichText;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
	public sealed class RunbookJobOutputViewModel : ReactiveObject, IDisposable, IRunbookJobOutputViewModel
	{
		/// <summary>
		/// These settings are static, so every run of one stream type shares the same instance
		/// across all view models; all five use 10pt Consolas and differ only in colour.
		/// </summary>
		private static readonly CharacterSettings ErrorSettings = new CharacterSettings
		{
			Color = new ColorInfo(Colors.Red),
			FontSize = new Extent(10.0, ExtentUnitType.Point),
			FontSettings = new FontSettings
			{
				Ascii = "Consolas"
			}
		};

		private static readonly CharacterSettings WarningSettings = new CharacterSettings
		{
			Color = new ColorInfo(Colors.Orange),
			FontSize = new Extent(10.0, ExtentUnitType.Point),
			FontSettings = new FontSettings
			{
				Ascii = "Consolas"
			}
		};

		private static readonly CharacterSettings VerboseSettings = new CharacterSettings
		{
			Color = new ColorInfo(Colors.DodgerBlue),
			FontSize = new Extent(10.0, ExtentUnitType.Point),
			FontSettings = new FontSettings
			{
				Ascii = "Consolas"
			}
		};

		/// <summary>
		/// Debug uses the same colour as Verbose but keeps its own instance.
		/// </summary>
		private static readonly CharacterSettings DebugSettings = new CharacterSettings
		{
			Color = new ColorInfo(Colors.DodgerBlue),
			FontSize = new Extent(10.0, ExtentUnitType.Point),
			FontSettings = new FontSettings
			{
				Ascii = "Consolas"
			}
		};

		/// <summary>
		/// The output colour is read from application resources once, when the type is first
		/// initialised, falling back to black if the resource is absent. Later resource changes are
		/// not picked up.
		/// </summary>
		private static readonly CharacterSettings OutputSettings = new CharacterSettings
		{
			Color = new ColorInfo((Color?)Application.Current.TryFindResource("RichTextDocumentCharacterSettingsDefaultColor") ?? Colors.Black),
			FontSize = new Extent(10.0, ExtentUnitType.Point),
			FontSettings = new FontSettings
			{
				Ascii = "Consolas"
			}
		};

		/// <summary>
		/// Holds the subscription to the stream cache so Dispose can end it.
		/// </summary>
		private readonly IDisposable _cleanUp;

		private RichTextDocument _jobOutput;

		/// <summary>
		/// Raises change notification only when the whole document is replaced on reset; appending
		/// runs changes the current document in place.
		/// </summary>
		public RichTextDocument JobOutput
		{
			get
			{
				return _jobOutput;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _jobOutput, value);
			}
		}

		public RunbookJobOutputViewModel(IObservableCache<AutomationJobStream, string> jobStreams)
		{
			EnsureArg.IsNotNull(jobStreams, nameof(jobStreams));
			_jobOutput = InitializeOutputDocument();
			// Sorting orders changes by CreateTime, with a missing time treated as earliest. Only
			// Add and Remove changes pass, so updates to an existing stream never change the text.
			// Changes are moved to the main thread before the document is touched.
			_cleanUp = jobStreams.Connect()
				.Sort(SortExpressionComparer<AutomationJobStream>.Ascending(x => x.CreateTime ?? DateTimeOffset.MinValue))
				.WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove)
				.ObserveOnMainThread()
				.ForEachChange(OnOutputStreamsChanged)
				.Subscribe();
		}

		public void Dispose()
		{
			_cleanUp?.Dispose();
		}

		private static RunNode CreateOutputItem(AutomationJobStream stream)
		{
			RunNode runNode = new RunNode();
			// The text is trimmed and then gets two line breaks, so consecutive streams are
			// separated by a blank line inside the same paragraph; "  done " becomes "done" plus
			// two newlines.
			string text = new StringBuilder(stream.StreamText.Trim()).AppendLine().AppendLine()
				.ToString();
			runNode.SetText(text);
			runNode.Settings = GetCharacterSettings(stream.StreamType);
			return runNode;
		}

		/// <summary>
		/// Any stream type without its own case, Output included, gets OutputSettings.
		/// </summary>
		private static CharacterSettings GetCharacterSettings(JobStreamType streamType)
		{
			switch (streamType)
			{
			case JobStreamType.Error:
				return ErrorSettings;
			case JobStreamType.Warning:
				return WarningSettings;
			case JobStreamType.Debug:
				return DebugSettings;
			case JobStreamType.Verbose:
				return VerboseSettings;
			default:
				return OutputSettings;
			}
		}

		/// <summary>
		/// Builds an empty document whose background comes from the
		/// "RichTextDocumentBackgroundColor" resource, or white when that resource is missing.
		/// </summary>
		private static RichTextDocument InitializeOutputDocument()
		{
			RichTextDocument document = new RichTextDocument();
			DocumentRootNode rootNode = document.RootNode;
			DocumentSettings settings = new DocumentSettings();
			settings.Background = (Color?)Application.Current.TryFindResource("RichTextDocumentBackgroundColor") ?? Colors.White;
			rootNode.Settings = settings;
			return document;
		}

		/// <summary>
		/// A removal clears the whole document rather than deleting one run; earlier streams are
		/// not re-added.
		/// </summary>
		private void OnOutputStreamsChanged(Change<AutomationJobStream, string> change)
		{
			if (change.Reason == ChangeReason.Remove)
			{
				ResetJobOutput();
				return;
			}
			RunNode runNode = CreateOutputItem(change.Current);
			UpdateOutputDocument(runNode);
		}

		private void ResetJobOutput()
		{
			JobOutput = InitializeOutputDocument();
		}

		private void UpdateOutputDocument(NodeBase node)
		{
			// Every run goes into the last paragraph of the body, so the output is one growing
			// paragraph. A fresh document has no paragraph, so the first append creates one.
			NodeBase paragraph = ((NodeBase)JobOutput.RootNode.Body).ChildNodes.LastOrDefault((NodeBase x) => x is ParagraphNode);
			if (paragraph == null)
			{
				paragraph = new ParagraphNode();
				((NodeBase)JobOutput.RootNode.Body).ChildNodes.Add(paragraph);
			}
			paragraph.ChildNodes.Add(node);
		}
	}
	public class RunbookJobParameterTemplateSelector : DataTemplateSelector
	{
		public DataTemplate BoolValueTemplate { get; set; }

		public DataTemplate DateTimeValueTemplate { get; set; }

		public DataTemplate StringValueTemplate { get; set; }

		/// <summary>
		/// Items that are not parameter view models get no template (null). DateTime gets the date
		/// template, and bool or SwitchParameter gets the boolean one. Every other type, including
		/// the object fallback for an unresolved type name, gets the string template.
		/// </summary>
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			RunbookJobParameterViewModel runbookJobParameterViewModel = item as RunbookJobParameterViewModel;
			if (runbookJobParameterViewModel == null)
			{
				return null;
			}
			if (runbookJobParameterViewModel.ParameterType == typeof(DateTime))
			{
				return DateTimeValueTemplate;
			}
			if (runbookJobParameterViewModel.ParameterType == typeof(bool) || runbookJobParameterViewModel.ParameterType == typeof(SwitchParameter))
			{
				return BoolValueTemplate;
			}
			return StringValueTemplate;
		}
	}
	public sealed class RunbookJobParameterViewModel : ReactiveObject
	{
		private readonly IDisposable _cleanUp;

		private object value;

		/// <summary>
		/// Starts as an empty result, so bindings see a non-null, valid result before the
		/// validation observable first emits.
		/// </summary>
		private FluentValidation.Results.ValidationResult validationResult = new FluentValidation.Results.ValidationResult();

		public string HelpText { get; }

		public object DefaultValue => Parameter.DefaultValue;

		/// <summary>
		/// Uses the invariant culture, so the upper-cased name does not depend on the user's
		/// locale.
		/// </summary>
		public string DisplayName => Parameter.Name.ToUpperInvariant();

		public bool IsRequired => Parameter.IsRequired;

		public RunbookParameterDefinition Parameter { get; }

		public string ParameterName => Parameter.Name;

		public Type ParameterType { get; }

		public string TypeName => Parameter.TypeName;

		public FluentValidation.Results.ValidationResult ValidationResult
		{
			get
			{
				return validationResult;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref validationResult, value);
			}
		}

		public object Value
		{
			get
			{
				return value;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref this.value, value);
			}
		}

		public RunbookJobParameterViewModel(RunbookParameterDefinition automationRunbookParameter, IObservable<FluentValidation.Results.ValidationResult> validationObservable, object initialValue = null)
		{
			Parameter = EnsureArg.IsNotNull(automationRunbookParameter, nameof(automationRunbookParameter));
			// Type.GetType returns null for a name it cannot resolve, and the type then falls back
			// to object, which the selector shows with the string template.
			ParameterType = Type.GetType(automationRunbookParameter.TypeName) ?? typeof(object);
			// A supplied initial value wins; otherwise the value is whatever GetDefaultValue
			// yields for the resolved type.
			Value = initialValue ?? ParameterType.GetDefaultValue();
			HelpText = FormatHelpText();
			// ValidationResult then follows every emission of the observable until Dispose ends
			// the binding.
			_cleanUp = validationObservable.BindTo(this, x => x.ValidationResult);
		}

		/// <summary>
		/// The class does not implement IDisposable, so owners must call this explicitly to end the
		/// validation binding.
		/// </summary>
		public void Dispose()
		{
			_cleanUp.Dispose();
		}

		/// <summary>
		/// The help text always starts with a line giving the type name. Only string parameters get
		/// a second line, which tells the user to type the value without quotes.
		/// </summary>
		private string FormatHelpText()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine($"Type: {Parameter.TypeName}");
			if (ParameterType != typeof(string))
			{
				return stringBuilder.ToString();
			}
			stringBuilder.AppendLine("᛫ To use a custom string value, just type it in (no quotes required).");
			return stringBuilder.ToString();
		}
	}
	public sealed class RunbookJobStreamsViewModel : ReactiveObject, IDisposable
	{
		private readonly ReadOnlyObservableCollection<JobStreamViewModel> _streams;

		private readonly ObservableAsPropertyHelper<int> _errorCount;

		private readonly ObservableAsPropertyHelper<int> _outputCount;

		private readonly ObservableAsPropertyHelper<int> _verboseCount;

		private readonly ObservableAsPropertyHelper<int> _warningCount;

		/// <summary>
		/// Collects the five pipeline subscriptions and the published connection so one Dispose
		/// ends them all.
		/// </summary>
		private readonly System.Reactive.Disposables.CompositeDisposable _cleanUp = new System.Reactive.Disposables.CompositeDisposable();

		/// <summary>
		/// Every toggled stream type is shown until the user turns it off.
		/// </summary>
		private bool showOutputStreams = true;

		private bool showVerboseStreams = true;

		private bool showWarningStreams = true;

		private bool showErrorStreams = true;

		public int ErrorCount => _errorCount.Value;

		public ReadOnlyObservableCollection<JobStreamViewModel> JobStreams => _streams;

		public int OutputCount => _outputCount.Value;

		public bool ShowErrorStreams
		{
			get
			{
				return showErrorStreams;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref showErrorStreams, value);
			}
		}

		public bool ShowOutputStreams
		{
			get
			{
				return showOutputStreams;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref showOutputStreams, value);
			}
		}

		public bool ShowVerboseStreams
		{
			get
			{
				return showVerboseStreams;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref showVerboseStreams, value);
			}
		}

		public bool ShowWarningStreams
		{
			get
			{
				return showWarningStreams;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref showWarningStreams, value);
			}
		}

		public int VerboseCount => _verboseCount.Value;

		public int WarningCount => _warningCount.Value;

		public RunbookJobStreamsViewModel(IObservableCache<AutomationJobStream, string> jobStreams, IViewModelFactory viewModelFactory)
		{
			EnsureArg.IsNotNull(jobStreams, nameof(jobStreams));
			// Batch buffers cache changes for one second, so the list and counters update at most
			// about once per second. Publish shares one upstream subscription among the five
			// pipelines below, and nothing flows until Connect is called.
			IConnectableObservable<IChangeSet<AutomationJobStream, string>> source = jobStreams.Connect().Batch(TimeSpan.FromSeconds(1.0)).Publish();
			// Any change to the four toggles builds a new predicate, and Filter then re-evaluates
			// every item already in the list.
			IObservable<Func<AutomationJobStream, bool>> filterPredicate = this.WhenAnyValue(x => x.ShowOutputStreams, x => x.ShowVerboseStreams, x => x.ShowWarningStreams, x => x.ShowErrorStreams, CreateFilterPredicate);
			// With a reset threshold of 25, a change set larger than 25 items rebuilds the bound
			// collection with a reset instead of applying individual changes.
			source.Sort(SortExpressionComparer<AutomationJobStream>.Ascending(x => x.CreateTime ?? DateTimeOffset.MinValue))
				.Filter(filterPredicate)
				.Transform(viewModelFactory.JobStreamViewModel)
				.ObserveOnMainThread()
				.Bind(out _streams, 25)
				.Subscribe()
				.DisposeWith(_cleanUp);
			// The counters read from the unfiltered source, so they keep counting streams whose
			// type is currently hidden.
			source.Filter(x => x.StreamType == JobStreamType.Error)
				.ForAggregation()
				.Count()
				.ToProperty(this, x => x.ErrorCount, out _errorCount, false, RxSchedulers.MainThreadScheduler)
				.DisposeWith(_cleanUp);
			source.Filter(x => x.StreamType == JobStreamType.Output)
				.ForAggregation()
				.Count()
				.ToProperty(this, x => x.OutputCount, out _outputCount, false, RxSchedulers.MainThreadScheduler)
				.DisposeWith(_cleanUp);
			source.Filter(x => x.StreamType == JobStreamType.Verbose)
				.ForAggregation()
				.Count()
				.ToProperty(this, x => x.VerboseCount, out _verboseCount, false, RxSchedulers.MainThreadScheduler)
				.DisposeWith(_cleanUp);
			source.Filter(x => x.StreamType == JobStreamType.Warning)
				.ForAggregation()
				.Count()
				.ToProperty(this, x => x.WarningCount, out _warningCount, false, RxSchedulers.MainThreadScheduler)
				.DisposeWith(_cleanUp);
			// Connect must come last. Subscribers attached after connecting would miss the cache's
			// initial snapshot, which the published stream does not replay.
			source.Connect().DisposeWith(_cleanUp);
		}

		public void Dispose()
		{
			_cleanUp.Dispose();
		}

		/// <summary>
		/// Each type maps to its toggle; a type with no toggle, such as Debug, is always shown.
		/// </summary>
		private static Func<AutomationJobStream, bool> CreateFilterPredicate(bool showOutputs, bool showVerbose, bool showWarnings, bool showErrors)
		{
			return delegate(AutomationJobStream jobStream)
			{
				switch (jobStream.StreamType)
				{
				case JobStreamType.Output:
					return showOutputs;
				case JobStreamType.Warning:
					return showWarnings;
				case JobStreamType.Error:
					return showErrors;
				case JobStreamType.Verbose:
					return showVerbose;
				default:
					return true;
				}
			};
		}
	}
}
