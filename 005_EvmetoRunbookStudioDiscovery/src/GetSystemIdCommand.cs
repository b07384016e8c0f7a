/*
 * Reads the machine's hardware UUID through Get-CimInstance on Win32_ComputerSystemProduct and
 * returns it as text, throwing when no usable value is found.
 */
using System;
using System.Linq;
using System.Management.Automation;

namespace Evmeto.RunbookStudio.Discovery
{
    /// <summary>
    /// Gets the system ID
    /// </summary>
    public class GetSystemIdCommand : DiscoveryCommand
    {
        protected override string DoRun()
        {
            if (TryGetSystemId(out string systemId))
            {
                return systemId;
            }

            // The base Run turns this exception into an error response.
            throw new InvalidOperationException("Failed to get system ID.");
        }

        private static bool TryGetSystemId(out string result)
        {
            result = null;

            using (PowerShell powerShell = PowerShell.Create())
            {
                var computerSystemProductObject = powerShell.AddCommand("Get-CimInstance")
                    .AddArgument("Win32_ComputerSystemProduct")
                    .Invoke()
                    .FirstOrDefault();

                // Null-conditional access gives null when the query returned no object or no UUID
                // property.
                var value = computerSystemProductObject?.Properties["UUID"]?.Value;

                if (value == null)
                {
                    return false;
                }

                if (value is string stringResult)
                {
                    result = stringResult;
                    return true;
                }

                // A Guid is formatted with 'D', giving 36 characters with hyphens; a value of any
                // other type makes the lookup fail.
                if (value is Guid guidResult)
                {
                    result = guidResult.ToString("D");
                    return true;
                }

                result = null;
                return false;
            }
        }
    }
}
