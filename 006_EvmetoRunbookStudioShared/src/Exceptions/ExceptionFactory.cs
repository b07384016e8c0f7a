/*
 * Builds ready-worded exceptions for common failures, so callers supply only the name, path or
 * module list involved and then throw the result themselves. Each method returns the exception,
 * typed as Exception, rather than throwing it, and picks a specific exception type per case, such
 * as InvalidOperationException for a missing connection type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Evmeto.RunbookStudio.Shared.Exceptions
{
    public static class ExceptionFactory
    {
        public static Exception ConnectionNotFoundException(string connectionName)
        {
            // Input that parses as a GUID is treated as an id, so the message speaks of an id; any
            // other text is reported as a connection name.
            return new SmartConnectionNotFoundException(Guid.TryParse(connectionName, out _)
                ? $"Cound not find the connection with id '{connectionName}'."
                : $"Could not find a connection with name '{connectionName}'.");
        }

        public static Exception ConnectionTypeNotFoundException(string name)
        {
            return new InvalidOperationException($"The connection type {name} could not be found. Please verify that the integration module has been installed correctly.");
        }

        public static Exception PowerShellModuleNotFoundException(string moduleName)
        {
            return new PowerShellCommandNotFoundException(
                $"The PowerShell module {moduleName} could not be found. Please ensure that it has been correctly installed.");
        }

        public static Exception PowerShellParameterSetNotDefined(string activityName)
        {
            return new DiscoveryException($"You must select a parameter set for the '{activityName}' activity.");
        }

        public static Exception PowerShellParameterSetNotFound(string activityName, string parameterSetName)
        {
            return new DiscoveryException($"The parameter set '{parameterSetName}' is not a valid selection for the '{activityName}' activity.");
        }

        public static Exception RunbookDependencyNotFoundException(IEnumerable<string> modules)
        {
            // The lambda captures index and increments it per element while string.Join
            // enumerates, numbering lines from 1: ["A","B"] gives "1. A" and "2. B" on separate
            // lines.
            var index = 1;
            var moduleString = string.Join(Environment.NewLine, modules.Select(x => $"{index++}. {x}"));

            StringBuilder stringBuilder = new StringBuilder("The following integration modules were not found and must be installed before you can open the runbook:");
            // Two line breaks leave a blank line between the heading and the numbered list.
            stringBuilder.AppendLine().AppendLine().Append(moduleString);
            return new InvalidRunbookException(stringBuilder.ToString());
        }

        public static Exception RunbookFileNotFoundException(string filePath)
        {
            return new InvalidRunbookException("Sorry, we could not find your file. Was it moved, renamed or deleted? (" + filePath + ")");
        }
    }
}
