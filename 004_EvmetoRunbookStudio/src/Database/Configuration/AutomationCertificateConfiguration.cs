/*
 * Maps AutomationCertificate with only the shared AutomationEntityConfiguration rules and adds
 * nothing of its own.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Database.Configuration;

public sealed class AutomationCertificateConfiguration : AutomationEntityConfiguration<AutomationCertificate>
{
}
