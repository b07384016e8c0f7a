/*
 * Converts a source graph runbook into an IGraphicalRunbook. Convert copies parameters, links,
 * activities and output types into Runbook, in that order, through AddOrUpdate. Each source
 * activity is handed this converter through Accept. The matching IActivityVisitor.Visit casts it
 * to its concrete source type, and a private Visit overload builds the target activity into
 * _currentActivity, which is then added. For each source parameter, _currentParameter is set and
 * the value descriptor is visited. The matching IValueDescriptorVisitor.Visit writes a data source
 * into the current activity's Parameters. Positions are stretched vertically, and discovered
 * command metadata takes precedence over metadata stored in the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using EnsureThat;
using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
using Evmeto.RunbookStudio.Properties;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Models;
using AzureCommandActivity = Evmeto.Azure.GraphRunbook.Model.CommandActivity;
using AzureCommandActivityType = Evmeto.Azure.GraphRunbook.Model.CommandActivityType;
using ConstantValueDescriptor = Evmeto.Azure.GraphRunbook.Model.ConstantValueDescriptor;
using GraphRunbook = Evmeto.Azure.GraphRunbook.Model.GraphRunbook;
using AzureInlineScriptActivity = Evmeto.Azure.GraphRunbook.Model.InlineScriptActivity;
using AzureInvokeRunbookActivity = Evmeto.Azure.GraphRunbook.Model.InvokeRunbookActivity;
using AzureInvokeRunbookActivityType = Evmeto.Azure.GraphRunbook.Model.InvokeRunbookActivityType;
using AzureJunctionActivity = Evmeto.Azure.GraphRunbook.Model.JunctionActivity;
using Link = Evmeto.Azure.GraphRunbook.Model.Link;
using AzureWorkflowScriptActivity = Evmeto.Azure.GraphRunbook.Model.WorkflowScriptActivity;
using IActivityVisitor = Evmeto.Azure.GraphRunbook.Model.ExecutableView.IActivityVisitor;

namespace Evmeto.RunbookStudio.Converters
{
	/// <summary>
	/// An <see cref="IGraphicalRunbook"/> from a legacy Azure runbook
	/// </summary>
	public sealed partial class AzureRunbookConverter : IActivityVisitor, IValueDescriptorVisitor
	{
		/// <summary>
		/// Queried in FromAzure for a command's current parameter sets and output types.
		/// </summary>
		private readonly IDiscoveryService _discoveryService;
		/// <summary>
		/// Scale matrix built in the constructor. It maps (x, y) to (x, y * 1.35).
		/// </summary>
		private readonly Matrix _pointConversionMatrix;
		private readonly GraphRunbook _sourceRunbook;
		/// <summary>
		/// Activity being built, shared by the private Visit overloads, the explicit visits that
		/// add it to Runbook, and SetParameterValue, which writes parameter values into it.
		/// </summary>
		private Activity _currentActivity;
		/// <summary>
		/// Name of the parameter whose value descriptor is being visited. While it is null,
		/// SetParameterValue discards values.
		/// </summary>
		private string? _currentParameter;

		/// <summary>
		/// Both colors are read from settings when the converter is created. They are applied when
		/// activities and links are built, so changes must happen before Convert.
		/// </summary>
		public string ActivityStrokeColor { get; set; } = Settings.Default.ActivityStrokeColor;
		public string LinkStrokeColor { get; set; } = Settings.Default.LinkStrokeColor;

		public AzureRunbookConverter(GraphRunbook sourceRunbook, IDiscoveryService discoveryService)
		{
			_sourceRunbook = Ensure.Any.IsNotNull(sourceRunbook);
			_discoveryService = Ensure.Any.IsNotNull(discoveryService);

			Runbook = new GraphicalRunbook();
			_pointConversionMatrix = new Matrix();
			// Only the y axis is scaled. For example, a source position of (100, 200) becomes
			// (100, 270).
			_pointConversionMatrix.Scale(1, 1.35);
		}

		/// <summary>
		/// Target that receives every converted item, and the value Convert returns.
		/// </summary>
		public IGraphicalRunbook Runbook
		{
			get;
			set;
		}

		/// <summary>
		/// Only the two concrete invocation types are handled; anything else throws
		/// InvalidRunbookException naming the activity. The private Visit must run before
		/// AddOrUpdate because it is what sets _currentActivity.
		/// </summary>
		void IActivityVisitor.Visit(IInvocationActivity activity)
		{
			if (activity is AzureInvokeRunbookActivity invokeRunbookActivity)
			{
				Visit(invokeRunbookActivity);
				Runbook.AddOrUpdate(_currentActivity);
			}
			else if (activity is AzureCommandActivity commandActivity)
			{
				Visit(commandActivity);
				Runbook.AddOrUpdate(_currentActivity);
			}
			else
			{
				throw new InvalidRunbookException($"Failed to convert activity '{activity.Name}'.");
			}
		}

		/// <summary>
		/// An IInlineScriptActivity that is not the concrete source type throws rather than being
		/// skipped.
		/// </summary>
		void IActivityVisitor.Visit(IInlineScriptActivity activity)
		{
			if (activity is not AzureInlineScriptActivity inlineScriptActivity)
			{
				throw new InvalidRunbookException($"Failed to convert activity '{activity.Name}'.");
			}

			Visit(inlineScriptActivity);
			Runbook.AddOrUpdate(_currentActivity);
		}

		void IActivityVisitor.Visit(IJunctionActivity activity)
		{
			if (activity is not AzureJunctionActivity junctionActivity)
			{
				throw new InvalidRunbookException($"Failed to convert activity '{activity.Name}'.");
			}

			Visit(junctionActivity);
			Runbook.AddOrUpdate(_currentActivity);
		}

		void IActivityVisitor.Visit(IWorkflowScriptActivity activity)
		{
			if (activity is not AzureWorkflowScriptActivity workflowScriptActivity)
			{
				throw new InvalidRunbookException($"Failed to convert activity '{activity.Name}'.");
			}

			Visit(workflowScriptActivity);
			Runbook.AddOrUpdate(_currentActivity);
		}

		/// <summary>
		/// A null value becomes a null data source and an empty string gets its own data source.
		/// Any other value is kept as is. The null check comes first so Equals is never called on
		/// null.
		/// </summary>
		void IValueDescriptorVisitor.Visit(IConstantValueDescriptor valueDescriptor)
		{
			if (valueDescriptor.Value == null)
			{
				SetParameterValue(new NullConstantValueDataSource());
				return;
			}

			if (valueDescriptor.Value.Equals(string.Empty))
			{
				SetParameterValue(new EmptyStringConstantValueDataSource());
				return;
			}

			SetParameterValue(new ConstantValueDataSource(valueDescriptor.Value));
		}

		void IValueDescriptorVisitor.Visit(IPowerShellExpressionValueDescriptor valueDescriptor)
		{
			SetParameterValue(new PowerShellExpressionDataSource(valueDescriptor.Expression));
		}

		void IValueDescriptorVisitor.Visit(IActivityOutputValueDescriptor valueDescriptor)
		{
			// Field path segments are joined with dots, so ["Properties", "Name"] becomes
			// "Properties.Name". A null path stays null.
			string path = valueDescriptor.FieldPath == null ? null : string.Join(".", valueDescriptor.FieldPath);
			SetParameterValue(new ActivityOutputDataSource(valueDescriptor.ActivityName.ToString())
			{
				Path = path
			});
		}

		/// <summary>
		/// Asset, variable and runbook parameter descriptors become data sources keyed only by the
		/// referenced name as a string.
		/// </summary>
		void IValueDescriptorVisitor.Visit(IAutomationVariableValueDescriptor valueDescriptor)
		{
			SetParameterValue(new VariableAssetDataSource(valueDescriptor.VariableName.ToString()));
		}

		void IValueDescriptorVisitor.Visit(IAutomationCertificateValueDescriptor valueDescriptor)
		{
			SetParameterValue(new CertificateAssetDataSource(valueDescriptor.CertificateName.ToString()));
		}

		void IValueDescriptorVisitor.Visit(IAutomationCredentialValueDescriptor valueDescriptor)
		{
			SetParameterValue(new CredentialAssetDataSource(valueDescriptor.CredentialName.ToString()));
		}

		void IValueDescriptorVisitor.Visit(IAutomationConnectionValueDescriptor valueDescriptor)
		{
			SetParameterValue(new ConnectionAssetDataSource(valueDescriptor.ConnectionName.ToString()));
		}

		void IValueDescriptorVisitor.Visit(IRunbookParameterValueDescriptor valueDescriptor)
		{
			SetParameterValue(new RunbookParameterDataSource(valueDescriptor.ParameterName.ToString()));
		}

		/// <summary>
		/// Links are added before activities. Activities must follow parameters and links only as
		/// far as AddOrUpdate requires; each step adds straight into Runbook.
		/// </summary>
		public IGraphicalRunbook Convert()
		{
			ConvertParameters();
			ConvertLinks();
			ConvertActivities();
			ConvertOutputTypes();

			return Runbook;
		}

		/// <summary>
		/// The source and destination entity ids become the parent and child activities. Link type,
		/// stream type and condition go through their Convert extensions, and the link gets the
		/// current LinkStrokeColor. A null link fails the Ensure check.
		/// </summary>
		public ActivityLink ConvertLink(Link source)
		{
			Ensure.Any.IsNotNull(source);

			return new ActivityLink
			{
				Description = source.Description,
				ChildActivity = source.DestinationActivityEntityId,
				LinkType = source.LinkType.Convert(),
				LinkStreamType = source.LinkStreamType.Convert(),
				ParentActivity = source.SourceActivityEntityId,
				Condition = source.Condition.Convert(),
				StrokeColor = LinkStrokeColor
			};
		}

		private Position AdjustPosition(int x, int y)
		{
			// Point.Multiply applies the scale matrix to the integer source coordinates.
			Point convertedPosition = Point.Multiply(new Point(x, y), _pointConversionMatrix);
			return new Position(convertedPosition.X, convertedPosition.Y);
		}

		private void ConvertActivities()
		{
			foreach (IActivity sourceActivity in _sourceRunbook.Activities)
			{
				sourceActivity.Accept(this);
			}
		}

		/// <summary>
		/// Only a constant descriptor holding a TimeSpan yields a delay. Every other descriptor,
		/// including null or an expression, gives a zero delay.
		/// </summary>
		private static TimeSpan ConvertLoopDelay(IValueDescriptor value)
		{
			if (value is ConstantValueDescriptor { Value: TimeSpan loopDelay })
			{
				return loopDelay;
			}

			return TimeSpan.FromSeconds(0);
		}

		private void ConvertParameters()
		{
			foreach (var parameter in _sourceRunbook.Parameters)
			{
				Runbook.AddOrUpdate(parameter.ToRunbookParameter());
			}
		}

		private void ConvertLinks()
		{
			foreach (Link link in _sourceRunbook.Links)
			{
				Runbook.AddOrUpdate(ConvertLink(link));
			}
		}

		private void ConvertOutputTypes()
		{
			foreach (string outputType in _sourceRunbook.OutputTypes)
			{
				// The output type string serves both as the constructor argument and as TypeName.
				Runbook.AddOrUpdate(new RunbookOutput(outputType) { TypeName = outputType });
			}
		}

		/// <summary>
		/// Prefers the command found by the discovery service. Otherwise it falls back to the
		/// parameter sets stored in the source, with one output type taken from each parameter set,
		/// so duplicates can appear.
		/// </summary>
		private CommandActivityType FromAzure(AzureCommandActivityType source)
		{
			EnsureArg.IsNotNull(source);

			// The third argument is left null; ParameterSets and OutputTypes are assigned in both
			// branches below.
			var newCommandActivityType = new CommandActivityType(source.ModuleName, source.CommandName, null);

			if (_discoveryService.TryGetCommand(source.ModuleName, source.CommandName, out PowerShellCommand foundCommand)
			    && foundCommand != null)
			{
				newCommandActivityType.ParameterSets = foundCommand.ParameterSets;
				newCommandActivityType.OutputTypes = foundCommand.OutputTypes;
			}
			else
			{
				newCommandActivityType.ParameterSets = source.InputParameterSets.Convert().ToList();
				newCommandActivityType.OutputTypes = source.InputParameterSets.Select(x => x.OutputTypeName).ToList();
			}

			return newCommandActivityType;
		}

		/// <summary>
		/// Returns silently when no parameter is current. It throws when the current activity
		/// cannot hold parameters. Otherwise it sets or overwrites the entry for the current
		/// parameter name.
		/// </summary>
		private void SetParameterValue(IDataSource dataSource)
		{
			if (_currentParameter == null)
			{
				return;
			}

			if (_currentActivity is not ParameterizedActivity parameterizedActivity)
			{
				throw new InvalidOperationException($"The activity '{_currentActivity.Name}' does not have parameters.");
			}

			parameterizedActivity.Parameters[_currentParameter] = dataSource;
		}

		private void Visit(AzureCommandActivity source)
		{
			CommandActivityType commandActivityType = FromAzure(source.CommandType);
			Position convertedPosition = AdjustPosition(source.PositionX, source.PositionY);

			var newActivity = new CommandActivity(commandActivityType, source.EntityId)
			{
				CustomParameters = source.CustomParameters,
				Description = source.Description,
				IsCheckpoint = source.CheckpointAfter,
				Name = source.Name.ToString(),
				ParameterSet = source.ParameterSetName,
				ExceptionsToErrors = source.ExceptionsToErrors,
				LoopExitCondition = source.LoopExitCondition.Convert(),
				LoopDelay = ConvertLoopDelay(source.LoopDelay),
				Position = convertedPosition,
				StrokeColor = ActivityStrokeColor
			};

			// Legacy runbooks specify invalid parameter sets (e.g. Get-AzAutomationConnection -Id)
			if (!commandActivityType.ParameterSets.Any(x => x.Name.Equals(newActivity.ParameterSet, StringComparison.OrdinalIgnoreCase)))
			{
				// GetDefaultParameterSet may return null, which leaves ParameterSet null.
				ParameterSet? defaultParameterSet = commandActivityType.GetDefaultParameterSet();
				newActivity.ParameterSet = defaultParameterSet?.Name;
			}

			// This must be assigned before the parameter loop, because each value visit writes
			// into _currentActivity through SetParameterValue.
			_currentActivity = newActivity;

			// Each parameter name is stored before its descriptor's Accept, so the value visit
			// knows which Parameters entry to fill.
			foreach (KeyValuePair<ParameterName, IValueDescriptor> keyValuePair in source.Parameters)
			{
				_currentParameter = keyValuePair.Key.ToString();
				keyValuePair.Value.Accept(this);
			}
		}

		/// <summary>
		/// Inline script activities have no parameter loop and no ExceptionsToErrors.
		/// </summary>
		private void Visit(AzureInlineScriptActivity source)
		{
			Position convertedPosition = AdjustPosition(source.PositionX, source.PositionY);

			var newActivity = new InlineScriptActivity(source.EntityId)
			{
				CustomParameters = source.CustomParameters,
				Description = source.Description,
				IsCheckpoint = source.CheckpointAfter,
				Name = source.Name.ToString(),
				LoopExitCondition = source.LoopExitCondition.Convert(),
				LoopDelay = ConvertLoopDelay(source.LoopDelay),
				Position = convertedPosition,
				ScriptBlock = source.ScriptBlock,
				StrokeColor = ActivityStrokeColor
			};

			_currentActivity = newActivity;
		}

		private void Visit(AzureInvokeRunbookActivity source)
		{
			// The cast assumes the invocation type is the source model's
			// InvokeRunbookActivityType; any other type throws InvalidCastException.
			InvokeRunbookActivityType invocationType = ((AzureInvokeRunbookActivityType)source.InvocationActivityType).Convert();
			Position convertedPosition = AdjustPosition(source.PositionX, source.PositionY);

			var newActivity = new InvokeRunbookActivity(invocationType, source.EntityId)
			{
				CustomParameters = source.CustomParameters,
				Description = source.Description,
				IsCheckpoint = source.CheckpointAfter,
				ExceptionsToErrors = source.ExceptionsToErrors,
				Name = source.Name.ToString(),
				LoopExitCondition = source.LoopExitCondition.Convert(),
				LoopDelay = ConvertLoopDelay(source.LoopDelay),
				Position = convertedPosition,
				StrokeColor = ActivityStrokeColor
			};

			_currentActivity = newActivity;

			foreach (KeyValuePair<ParameterName, IValueDescriptor> keyValuePair in source.Parameters)
			{
				_currentParameter = keyValuePair.Key.ToString();
				keyValuePair.Value.Accept(this);
			}
		}

		/// <summary>
		/// Junctions keep only description, checkpoint, name, position and color.
		/// </summary>
		private void Visit(AzureJunctionActivity source)
		{
			Position convertedPosition = AdjustPosition(source.PositionX, source.PositionY);

			var newActivity = new JunctionActivity(source.EntityId)
			{
				Description = source.Description,
				IsCheckpoint = source.CheckpointAfter,
				Name = source.Name.ToString(),
				Position = convertedPosition,
				StrokeColor = ActivityStrokeColor
			};

			_currentActivity = newActivity;
		}

		/// <summary>
		/// Only the first output type name is kept. It is null when the list is null or empty.
		/// </summary>
		private void Visit(AzureWorkflowScriptActivity source)
		{
			Position convertedPosition = AdjustPosition(source.PositionX, source.PositionY);

			var newActivity = new WorkflowScriptActivity(source.EntityId)
			{
				Description = source.Description,
				IsCheckpoint = source.CheckpointAfter,
				Name = source.Name.ToString(),
				ExceptionsToErrors = source.ExceptionsToErrors,
				Position = convertedPosition,

				LoopExitCondition = source.LoopExitCondition.Convert(),
				LoopDelay = ConvertLoopDelay(source.LoopDelay),

				Begin = source.Begin,
				Process = source.Process,
				End = source.End,

				StrokeColor = ActivityStrokeColor,

				OutputTypeName = source.OutputTypeNames?.FirstOrDefault()
			};

			_currentActivity = newActivity;
		}
	}
}
