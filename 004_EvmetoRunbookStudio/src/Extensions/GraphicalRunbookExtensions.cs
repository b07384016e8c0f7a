/*
 * Each of the five methods builds a diagram activity for one cmdlet of the
 * Orchestrator.AssetManagement.Cmdlets module and hands it to the given runbook view model. The
 * path is the same in every method: describe the command with a single default parameter set, wrap
 * it in a CommandActivityType and a CommandActivity, place it on the diagram, bind the Name
 * parameter to the caller's constant, then pass it to AddNewActivity. No state is shared between
 * calls, because each call builds fresh objects. The only ordering needed is that Parameters is
 * set before the activity is passed on.
 */
using System.Windows;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Extensions
{
    /// <summary>
    /// Extensions to <see cref="IGraphicalRunbookViewModel"/>
    /// </summary>
    public static class GraphicalRunbookExtensions
    {
        /// <summary>
        /// Adds a get certificate activity
        /// </summary>
        /// <param name="runbook"></param>
        /// <param name="name">Name of the certificate</param>
        /// <param name="position">Position on the diagram</param>
        public static void AddGetCertificateActivity(
            this IGraphicalRunbookViewModel runbook,
            string name,
            Point? position = null)
        {
            // The activity type is built from an inline command description rather than from a
            // lookup, so this method alone fixes the cmdlet name, module and parameter metadata
            // the activity carries.
            var activity = new CommandActivity(
                new CommandActivityType(
                    new PowerShellCommand
                    {
                        Name = "Get-AutomationCertificate",
                        ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                        ParameterSets = [
                            new ParameterSet("Default")
                            {
                                // Marking this set as the default gives the activity a parameter
                                // set to use when none is chosen explicitly.
                                IsDefault = true,
                                Syntax = "-Name <string> [<CommonParameters>]",
                                Parameters = [
                                    new Parameter("Name")
                                    {
                                        // The TypeName is the full CLR name, System.String, rather
                                        // than the PowerShell type alias.
                                        IsRequired = true,
                                        TypeName = typeof(string).FullName
                                    }
                                ]
                            }
                        ]
                    }
                ))
            {
                // A null position falls back to a parameterless Position; otherwise the WPF
                // Point's coordinates are copied, so Point(120, 40) becomes Position(120, 40).
                Position = position.HasValue ? new Position(position.Value.X, position.Value.Y) : new Position()
            };

            // The dictionary key "Name" is the same string as the Parameter id declared above, and
            // the two should be kept in step if either is renamed. The caller's name is stored as
            // a constant typed System.String, so the asset name is fixed at design time.
            activity.Parameters = new()
            {
                {
                    "Name",
                    new ConstantValueDataSource(name, typeof(string).FullName)
                }
            };

            // This is the only place the new activity leaves the method; everything before it just
            // assembles the object.
            runbook.AddNewActivity(activity);
        }

        /// <summary>
        /// Adds a get automation connection activity
        /// </summary>
        /// <param name="runbook"></param>
        /// <param name="name">Name of the connection</param>
        /// <param name="position">Position on the diagram</param>
        public static void AddGetConnectionActivity(
            this IGraphicalRunbookViewModel runbook,
            string name,
            Point? position = null)
        {
            // This method matches AddGetCertificateActivity step for step; only the cmdlet name
            // differs.
            var activity = new CommandActivity(
                new CommandActivityType(
                    new PowerShellCommand
                    {
                        Name = "Get-AutomationConnection",
                        ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                        ParameterSets = [
                            new ParameterSet("Default")
                            {
                                // This default set declares a single required Name parameter,
                                // matching the Syntax string below it.
                                IsDefault = true,
                                Syntax = "-Name <string> [<CommonParameters>]",
                                Parameters = [
                                    new Parameter("Name")
                                    {
                                        // The parameter is declared as required with the same
                                        // System.String type name that the constant data source
                                        // below uses.
                                        IsRequired = true,
                                        TypeName = typeof(string).FullName
                                    }
                                ]
                            }
                        ]
                    }
                ))
            {
                // Same rule as the other methods: with no point given, the activity gets a default
                // Position.
                Position = position.HasValue ? new Position(position.Value.X, position.Value.Y) : new Position()
            };

            // Name is bound to the constant connection name the caller passed in.
            activity.Parameters = new()
            {
                {
                    "Name",
                    new ConstantValueDataSource(name, typeof(string).FullName)
                }
            };

            // The activity is handed to the runbook fully configured, with its position and Name
            // binding already set.
            runbook.AddNewActivity(activity);
        }

        /// <summary>
        /// Adds a get automation credential activity
        /// </summary>
        /// <param name="runbook"></param>
        /// <param name="name">Name of the assset</param>
        /// <param name="position">Position on the diagram</param>
        public static void AddGetCredentialActivity(
            this IGraphicalRunbookViewModel runbook,
            string name,
            Point? position = null)
        {
            // The activity wraps Get-AutomationPSCredential; the module and the parameter layout
            // match the other getters.
            var activity = new CommandActivity(
                new CommandActivityType(
                    new PowerShellCommand
                    {
                        Name = "Get-AutomationPSCredential",
                        ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                        ParameterSets = [
                            new ParameterSet("Default")
                            {
                                // This is the only parameter set for the command, and it is
                                // flagged as the default.
                                IsDefault = true,
                                Syntax = "-Name <string> [<CommonParameters>]",
                                Parameters = [
                                    new Parameter("Name")
                                    {
                                        // Name is the single required parameter, typed by its full
                                        // CLR name.
                                        IsRequired = true,
                                        TypeName = typeof(string).FullName
                                    }
                                ]
                            }
                        ]
                    }
                ))
            {
                // A null position falls back to a default Position; otherwise the X and Y of the
                // point are copied.
                Position = position.HasValue ? new Position(position.Value.X, position.Value.Y) : new Position()
            };

            // The Name binding is written on a single line here, but it has the same key and
            // constant typing as the other methods.
            activity.Parameters = new()
            {
                { "Name", new ConstantValueDataSource(name, typeof(string).FullName) }
            };
            // The credential activity is added once Parameters holds its Name binding.
            runbook.AddNewActivity(activity);
        }

        /// <summary>
        /// Adds a get variable activity
        /// </summary>
        /// <param name="runbook"></param>
        /// <param name="name">Name of the variable</param>
        /// <param name="position">Position on the diagram</param>
        public static void AddGetVariableActivity(
            this IGraphicalRunbookViewModel runbook,
            string name,
            Point? position = null)
        {
            // This builds the Get-AutomationVariable activity with the same single-parameter
            // layout as the other getters.
            var activity = new CommandActivity(
                new CommandActivityType(
                    new PowerShellCommand
                    {
                        Name = "Get-AutomationVariable",
                        ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                        ParameterSets = [
                            new ParameterSet("Default")
                            {
                                // The default flag applies to the only parameter set defined for
                                // this command.
                                IsDefault = true,
                                Syntax = "-Name <string> [<CommonParameters>]",
                                Parameters = [
                                    new Parameter("Name")
                                    {
                                        // The Name parameter is required and declared as
                                        // System.String.
                                        IsRequired = true,
                                        TypeName = typeof(string).FullName
                                    }
                                ]
                            }
                        ]
                    }
                ))
            {
                // With no point given, the activity gets a default Position; otherwise the point's
                // coordinates are used.
                Position = position.HasValue ? new Position(position.Value.X, position.Value.Y) : new Position()
            };

            // The variable name the caller passed in becomes a constant string value for Name.
            activity.Parameters = new()
            {
                {
                    "Name",
                    new ConstantValueDataSource(name, typeof(string).FullName)
                }
            };

            // The activity is passed on after its position and Name binding are set.
            runbook.AddNewActivity(activity);
        }

        /// <summary>
        /// Adds a set variable activity
        /// </summary>
        /// <param name="runbook"></param>
        /// <param name="name">Name of the variable</param>
        /// <param name="position">Position on the diagram</param>
        public static void AddSetVariableActivity(
            this IGraphicalRunbookViewModel runbook,
            string name,
            Point? position = null)
        {
            // This builds the activity for Set-AutomationVariable, the one cmdlet here that
            // declares a second parameter.
            var activity = new CommandActivity(
                new CommandActivityType(
                    new PowerShellCommand
                    {
                        Name = "Set-AutomationVariable",
                        ModuleName = "Orchestrator.AssetManagement.Cmdlets",
                        ParameterSets = [
                            new ParameterSet("Default")
                            {
                                // The set is still named "Default" and flagged as default, as in
                                // the getters.
                                IsDefault = true,
                                Syntax = "-Name <string> [<CommonParameters>]",
                                Parameters = [
                                    new Parameter("Name")
                                    {
                                        // Two parameters are declared as required: Name, typed
                                        // System.String, and Value, typed System.Object, so
                                        // Value's declared type accepts any value.
                                        IsRequired = true,
                                        TypeName = typeof(string).FullName
                                    },
                                    new Parameter("Value")
                                    {
                                        IsRequired = true,
                                        TypeName = typeof(object).FullName
                                    }
                                ]
                            }
                        ]
                    }
                ))
            {
                // The position is resolved by the same null-or-copy rule used in every method
                // here.
                Position = position.HasValue ? new Position(position.Value.X, position.Value.Y) : new Position()
            };

            // Only the Name entry is added to this dictionary; it holds the caller's variable name
            // as a constant string.
            activity.Parameters = new()
            {
                {
                    "Name",
                    new ConstantValueDataSource(name, typeof(string).FullName)
                }
            };

            // The set-variable activity is passed to the runbook like the others.
            runbook.AddNewActivity(activity);
        }
    }
}
