using Infragistics.Documents.RichText;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    /// <summary>
    /// Provides an interface for interacting with Runbook Job Outputs
    /// </summary>
    public interface IRunbookJobOutputViewModel
    {
        /// <summary>
        /// Gets or sets the rich text document.
        /// </summary>
        RichTextDocument JobOutput { get; set; }
        /// <summary>
        /// Releases the job output document. It is declared here because the interface does not
        /// inherit IDisposable.
        /// </summary>
        void Dispose();
    }
}
