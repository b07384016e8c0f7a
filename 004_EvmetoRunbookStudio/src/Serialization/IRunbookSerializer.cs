using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Models;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Serialization
{
    /// <summary>
    /// Converts runbooks between stored text and IRunbook models, from blobs, files or account
    /// assets.
    /// </summary>
    public interface IRunbookSerializer
    {
        /// <summary>
        /// Reads the account's draft content, unlike DeserializePublishedRunbookAsync.
        /// </summary>
        Task<IRunbook> DeserializeDraftRunbookAsync(AutomationRunbook runbookAsset);

        /// <summary>
        /// Attempts to deserialize a runbook
        /// </summary>
        /// <param name="content">File content</param>
        /// <param name="filePath">If the runbook is deserialized from file on disk, this should be set, as the file path will be returned in CachedRunbook.</param>
        IRunbook? DeserializeFromBlob(string content, string? filePath);
        /// <summary>
        /// Async form of DeserializeFromBlob; it can also return null.
        /// </summary>
        Task<IRunbook?> DeserializeFromBlobAsync(string content, string? filePath);

        /// <summary>
        /// Attempts to deserialize a runbook
        /// </summary>
        IRunbook? DeserializeFromFile(string filePath);
        /// <summary>
        /// Async form of DeserializeFromFile; it can also return null.
        /// </summary>
        Task<IRunbook?> DeserializeFromFileAsync(string filePath);

        /// <summary>
        /// Reads the published content of the runbook asset.
        /// </summary>
        Task<IRunbook> DeserializePublishedRunbookAsync(AutomationRunbook runbookAsset);

        /// <summary>
        /// Serializes a runbook
        /// </summary>
        /// <param name="runbook">Runbook or Snippet</param>
        /// <param name="force">Forces the serialization operation, regardless of whether the runbook
        /// is determined as being up to date, according to the supplied timestamp. Default: false</param>
        string Serialize(IRunbook runbook, bool force = false);
        /// <summary>
        /// Async form of Serialize with the same force rule.
        /// </summary>
        Task<string> SerializeAsync(IRunbook runbook, bool force = false);

        /// <summary>
        /// Serializes a runbook to a file.
        /// </summary>
        /// <param name="runbook">Runbook or Snippet</param>
        /// <param name="filePath">Runbook file path</param>
        /// <param name="force">Forces the serialization operation, regardless of whether the runbook
        /// is determined as being up to date, according to the supplied timestamp. Default: false</param>
        void SerializeToFile(IRunbook runbook, string filePath, bool force = false);
        /// <summary>
        /// Async form of SerializeToFile with the same force rule.
        /// </summary>
        Task SerializeToFileAsync(IRunbook runbook, string filePath, bool force = false);
        /// <summary>
        /// Overloads read from published content or from a draft, and return null on failure.
        /// </summary>
        Task<IRunbook?> DeserializeRunbookAssetAsync(AutomationRunbookContent runbookContent);
        Task<IRunbook?> DeserializeRunbookAssetAsync(AutomationRunbookDraft runbookDraft);
    }
}
