/*
 * Applies the shared automation entity mapping to variables and adds no settings of its own.
 */
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Database.Configuration;

using Microsoft.EntityFrameworkCore.Metadata.Builders;

public sealed class AutomationVariableConfiguration : AutomationEntityConfiguration<AutomationVariable>
{
}
