/*
 * States a job's provisioning can report, with Processing as the zero default.
 */
namespace Evmeto.RunbookStudio.Models.Automation
{

    public enum JobProvisioningState
    {
        Processing,
        Suspended,
        Succeeded,
        Failed,
    }
}
