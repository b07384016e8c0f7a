/*
 * Turns the studio's activity models into Graph Runbook model activities by running a new visitor
 * over each activity. The public Convert methods create an OnPremToAzureActivityVisitor that
 * carries the Force flag, and the activity's Accept call returns that visitor's result. Smart
 * activities are first finalized by the discovery service and then converted through another Visit
 * overload. Each overload copies the name, id, description, checkpoint and loop settings, rescales
 * the canvas position, and converts activity types, conditions and parameter values through the
 * static Convert helpers and AddParameters.
 */
using Evmeto.Azure.GraphRunbook.Model;
using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Models;
using EnsureThat;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Parameter = Evmeto.Azure.GraphRunbook.Model.Parameter;
using ParameterSet = Evmeto.Azure.GraphRunbook.Model.ParameterSet;
using ConditionalExpression = Evmeto.Azure.GraphRunbook.Model.Condition;
using Activity = Evmeto.Azure.GraphRunbook.Model.Activity;
using CommandActivity = Evmeto.Azure.GraphRunbook.Model.CommandActivity;
using InvokeRunbookActivity = Evmeto.Azure.GraphRunbook.Model.InvokeRunbookActivity;
using WorkflowScriptActivity = Evmeto.Azure.GraphRunbook.Model.WorkflowScriptActivity;
using JunctionActivity = Evmeto.Azure.GraphRunbook.Model.JunctionActivity;
using InlineScriptActivity = Evmeto.Azure.GraphRunbook.Model.InlineScriptActivity;
using InvocationActivity = Evmeto.Azure.GraphRunbook.Model.InvocationActivity;
using CommandActivityType = Evmeto.Azure.GraphRunbook.Model.CommandActivityType;
using InvokeRunbookActivityType = Evmeto.Azure.GraphRunbook.Model.InvokeRunbookActivityType;

namespace Evmeto.RunbookStudio.Serialization
{
    public sealed class OnPremActivityConverter
    {
        /// <summary>
        /// Used only to build visitors. The constructor rejects null, so every visitor built here
        /// receives a non-null service.
        /// </summary>
        private readonly IDiscoveryService _discoveryService;

        public OnPremActivityConverter(IDiscoveryService discoveryService)
        {
            _discoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
        }

        /// <summary>
        /// Conversion is deferred by Select: each activity is converted, and any exception is
        /// thrown, only when the result is enumerated. Enumerating twice converts twice. A null
        /// sequence fails at once, through LINQ's argument check.
        /// </summary>
        public IEnumerable<Activity> Convert(IEnumerable<Shared.Models.Activity> activities, bool force = false)
        {
            return activities.Select(x => Convert(x, force));
        }

        public Activity Convert(Shared.Models.Activity activity, bool force = false)
        {
            Ensure.Any.IsNotNull(activity, nameof(activity));
            // A new visitor for each call keeps one conversion's Force setting out of any other
            // conversion.
            var visitor = new OnPremToAzureActivityVisitor(_discoveryService) { Force = force };
            return activity.Accept(visitor);
        }

        private class OnPremToAzureActivityVisitor : IActivityVisitor<Activity>
        {
            private readonly IDiscoveryService _discoveryService;

            public OnPremToAzureActivityVisitor(IDiscoveryService discoveryService)
            {
                _discoveryService = discoveryService;
            }

            /// <summary>
            /// Copied into FinalizeOptions when a smart activity is finalized; no other Visit
            /// overload reads it.
            /// </summary>
            public bool Force { get; set; }

            public Activity Visit(SmartActivity activity)
            {
                Ensure.Any.IsNotNull(activity, nameof(activity));
                var finalizeOptions = new FinalizeOptions()
                {
                    Force = Force
                };
                // The discovery service resolves the smart activity into another activity. Its Id
                // is then overwritten so the result keeps the smart activity's Id.
                var result = _discoveryService.FinalizeSmartActivity(activity, finalizeOptions);
                result.Id = activity.Id;

                // The finalized activity is passed back to Visit, so this overload adds only the
                // finalization step before the normal conversion.
                return Visit(result);
            }

            public Activity Visit(Shared.Models.CommandActivity activity)
            {
                Ensure.Any.IsNotNull(activity, nameof(activity));
                // X is kept and Y is scaled by 0.875 (see GetPosition). The int casts below then
                // drop any fraction.
                var position = GetPosition(activity.Position);
                var activityType = Convert(activity.ActivityType);
                var model = new CommandActivity(activity.Name, activityType, activity.Id)
                {
                    CheckpointAfter = activity.IsCheckpoint,
                    CustomParameters = activity.CustomParameters,
                    Description = activity.Description,
                    ParameterSetName = activity.ParameterSet,
                    LoopExitCondition = Convert(activity.LoopExitCondition),
                    ExceptionsToErrors = activity.ExceptionsToErrors,
                    LoopDelay = new ConstantValueDescriptor(activity.LoopDelay),
                    PositionX = (int)position.X,
                    PositionY = (int)position.Y
                };

                // Only the named parameter set's parameters are converted, so an empty set name,
                // or a name not found among the type's sets, throws after the model is built and
                // the model is discarded.
                if (string.IsNullOrEmpty(activity.ParameterSet))
                {
                    throw ExceptionFactory.PowerShellParameterSetNotDefined(activity.Name);
                }

                var parameterSet = activity.ActivityType.ParameterSets.GetParameterSet(activity.ParameterSet);

                if (parameterSet is null)
                {
                    throw ExceptionFactory.PowerShellParameterSetNotFound(activity.Name, activity.ParameterSet);
                }

                // Parameters are taken from the selected set only; values held for parameters of
                // other sets are not copied.
                AddParameters(model, parameterSet.Parameters, activity.Parameters);

                return model;
            }

            public Activity Visit(Shared.Models.InvokeRunbookActivity activity)
            {
                Ensure.Any.IsNotNull(activity, nameof(activity));
                var position = GetPosition(activity.Position);
                var activityType = Convert(activity.ActivityType);
                // ParameterSetName is fixed to "Default" to match the single set that the
                // InvokeRunbookActivityType conversion creates.
                var model = new InvokeRunbookActivity(activity.Name, activityType, activity.Id)
                {
                    CheckpointAfter = activity.IsCheckpoint,
                    Description = activity.Description,
                    ParameterSetName = "Default",
                    LoopExitCondition = Convert(activity.LoopExitCondition),
                    ExceptionsToErrors = activity.ExceptionsToErrors,
                    LoopDelay = new ConstantValueDescriptor(activity.LoopDelay),
                    PositionX = (int)position.X,
                    PositionY = (int)position.Y
                };

                // All runbook parameters form that one set, so every declared parameter that has a
                // value is eligible.
                return AddParameters(model, activity.ActivityType.Parameters, activity.Parameters);
            }

            public Activity Visit(Shared.Models.WorkflowScriptActivity activity)
            {
                Ensure.Any.IsNotNull(activity, nameof(activity));
                var position = GetPosition(activity.Position);
                var model = new WorkflowScriptActivity(activity.Name, activity.Id)
                {
                    CheckpointAfter = activity.IsCheckpoint,
                    Description = activity.Description,
                    LoopExitCondition = Convert(activity.LoopExitCondition),
                    ExceptionsToErrors = activity.ExceptionsToErrors,
                    LoopDelay = new ConstantValueDescriptor(activity.LoopDelay),
                    PositionX = (int)position.X,
                    PositionY = (int)position.Y,

                    Process = activity.Process
                };

                // OutputTypeNames is assigned only for a non-empty name; otherwise it keeps the
                // model's own default. A single name becomes a one-element list.
                if (!string.IsNullOrEmpty(activity.OutputTypeName))
                {
                    model.OutputTypeNames = new List<string>() { activity.OutputTypeName };
                }

                return model;
            }

            public Activity Visit(Shared.Models.JunctionActivity activity)
            {
                Ensure.Any.IsNotNull(activity, nameof(activity));
                var position = GetPosition(activity.Position);
                // Junctions carry only name, id, description, checkpoint flag and position; no
                // loop or parameter settings are copied.
                return new JunctionActivity(activity.Name, activity.Id)
                {
                    CheckpointAfter = activity.IsCheckpoint,
                    Description = activity.Description,
                    PositionX = (int)position.X,
                    PositionY = (int)position.Y
                };
            }

            public Activity Visit(Shared.Models.InlineScriptActivity activity)
            {
                Ensure.Any.IsNotNull(activity, nameof(activity));
                var position = GetPosition(activity.Position);
                // The script block and custom parameters pass through unchanged; no parameter-set
                // lookup applies here.
                return new InlineScriptActivity(activity.Name, activity.Id)
                {
                    Description = activity.Description,
                    CustomParameters = activity.CustomParameters,
                    CheckpointAfter = activity.IsCheckpoint,
                    ScriptBlock = activity.ScriptBlock,
                    LoopExitCondition = Convert(activity.LoopExitCondition),
                    LoopDelay = new ConstantValueDescriptor(activity.LoopDelay),
                    PositionX = (int)position.X,
                    PositionY = (int)position.Y
                };
            }

            /// <summary>
            /// Walks the declared parameters rather than the supplied values. A value whose key
            /// matches no declared parameter Id is dropped, and a declared parameter with no value
            /// gets no entry. A null descriptor from OnPremDataSourceConverter is skipped, and the
            /// indexer assignment overwrites any entry already stored under that Id. Returns the
            /// same activity it was given.
            /// </summary>
            private static Activity AddParameters(InvocationActivity activity,
                IEnumerable<Shared.Models.Parameter> parameters,
                IDictionary<string, IDataSource> parameterValues)
            {
                foreach (var parameter in parameters)
                {
                    if (parameterValues.TryGetValue(parameter.Id, out var parameterValue))
                    {
                        var descriptor = OnPremDataSourceConverter.Convert(parameter, parameterValue);

                        if (descriptor != null)
                        {
                            activity.Parameters[parameter.Id] = descriptor;
                        }
                    }
                }

                return activity;
            }


            /// <summary>
            /// ModuleName is emptied when IsOrchestratorAssetManagementActivity is true. Every
            /// parameter set is converted, and each one loses its common parameters.
            /// </summary>
            private static CommandActivityType Convert(Shared.Models.CommandActivityType value)
            {
                return new CommandActivityType()
                {
                    CommandName = value.CommandName,
                    ModuleName = value.IsOrchestratorAssetManagementActivity() ? string.Empty : value.ModuleName,
                    InputParameterSets = value.ParameterSets.Select(Convert).ToList()
                };
            }

            /// <summary>
            /// IsEnabled true maps to Pass and false maps to Fail; the expression text is copied
            /// unchanged.
            /// </summary>
            private static ConditionalExpression Convert(Shared.Models.ConditionalExpression value)
            {
                return new ConditionalExpression(value.Expression)
                {
                    Mode = value.IsEnabled ? ConditionMode.Pass : ConditionMode.Fail
                };
            }

            /// <summary>
            /// All parameters are wrapped in one set named "Default", the name the
            /// InvokeRunbookActivity visit assigns. Unlike command parameter sets, common
            /// parameters are not filtered out here.
            /// </summary>
            private static InvokeRunbookActivityType Convert(Shared.Models.InvokeRunbookActivityType value)
            {
                return new InvokeRunbookActivityType()
                {
                    CommandName = value.CommandName,
                    InputParameterSets = new List<ParameterSet>()
                    {
                        new ParameterSet()
                        {
                            Name = "Default",
                            Parameters = value.Parameters.Select(Convert).ToList()
                        }
                    }
                };
            }

            /// <summary>
            /// Parameters for which IsCommonParameter returns true are left out of the converted
            /// set.
            /// </summary>
            private static ParameterSet Convert(Shared.Models.ParameterSet parameterSet)
            {
                return new ParameterSet()
                {
                    Name = parameterSet.Name,
                    Parameters = parameterSet.Parameters.Where(x => !x.IsCommonParameter()).Select(Convert).ToList()
                };
            }

            /// <summary>
            /// Optional is the inverse of IsRequired; the id, default value, description and type
            /// name are copied across.
            /// </summary>
            private static Parameter Convert(Shared.Models.Parameter parameter)
            {
                return new Parameter(parameter.Id)
                {
                    DefaultValue = parameter.DefaultValue,
                    Description = parameter.Description,
                    Optional = !parameter.IsRequired,
                    TypeName = parameter.TypeName
                };
            }

            /// <summary>
            /// Built once for the type and shared by all visitors.
            /// </summary>
            private static readonly Matrix PositionMatrix = CreatePositionMatrix();

            /// <summary>
            /// Scales X by 1.0 and Y by 0.875, with no translation.
            /// </summary>
            private static Matrix CreatePositionMatrix()
            {
                Matrix matrix = new Matrix();
                matrix.Scale(1.0, 0.875);
                return matrix;
            }

            private static Shared.Models.Position GetPosition(Shared.Models.Position position)
            {
                // Only Y comes from the transformed point; X is taken from the input. Example:
                // (200, 160) becomes (200, 140), and a Y of 100 becomes 87.5, which the visitors'
                // int cast truncates to 87.
                var point = Point.Multiply(new Point(position.X, position.Y), PositionMatrix);
                return new Shared.Models.Position(position.X, point.Y);
            }
        }
    }
}
