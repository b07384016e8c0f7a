/*
 * Converts runbooks between in-memory IRunbook models and their stored text by picking a concrete
 * serializer per call: the Azure graph serializer, LocalRunbookSerializer or
 * ScriptedRunbookSerializer. File paths pick the serializer by extension. Automation assets pick
 * it by runbook type, and the asset's name, description, type and logging flags are then copied
 * onto the result. File access goes through IFileService, and each Azure serializer is built fresh
 * with the current user stroke colors, so option changes apply from the next call. The async file
 * methods run their synchronous counterparts on the thread pool.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Serialization
{
    /// <summary>
    ///     Serializes or deserializes runbooks to Json format
    /// </summary>
    public sealed class RunbookSerializer : IRunbookSerializer
    {
        private readonly IDiscoveryService _discoveryService;
        private readonly IFileService _fileService;
        private readonly IUserOptions _userOptions;

        /// <summary>
        /// All three dependencies are required, and Ensure throws on null, so the other members use
        /// the fields without further checks.
        /// </summary>
        public RunbookSerializer(IDiscoveryService discoveryService, IFileService fileService, IUserOptions userOptions)
        {
            _discoveryService = Ensure.Any.IsNotNull(discoveryService, nameof(discoveryService));
            _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
            _userOptions = Ensure.Any.IsNotNull(userOptions, nameof(userOptions));
        }

        public async Task<IRunbook> DeserializeDraftRunbookAsync(AutomationRunbook runbookAsset)
        {
            Ensure.Any.IsNotNull(runbookAsset, nameof(runbookAsset));

            // A draft without content still deserializes, because its content becomes an empty
            // string rather than an error.
            var content = runbookAsset.Draft?.Content ?? string.Empty;

            return await DeserializeRunbookAssetAsync(runbookAsset, content).ConfigureAwait(false);
        }


        /// <summary>
        /// Deserialize a JSON string to a runbook instance
        /// </summary>
        public IRunbook DeserializeFromBlob(string content, string filePath)
        {
            // Content may be empty but not null; the path only chooses a serializer by its
            // extension, and nothing is read from disk.
            Ensure.String.IsNotNull(content, nameof(content));
            Ensure.String.IsNotNullOrEmpty(filePath, nameof(filePath));

            var serializer = GetSerializerFromPath(filePath);
            return serializer.Deserialize(content);
        }

        public async Task<IRunbook> DeserializeFromBlobAsync(string content, string filePath)
        {
            Ensure.String.IsNotNull(content, nameof(content));
            Ensure.String.IsNotNullOrEmpty(filePath, nameof(filePath));

            var serializer = GetSerializerFromPath(filePath);
            return await serializer.DeserializeAsync(content).ConfigureAwait(false);
        }

        public IRunbook DeserializeFromFile(string filePath)
        {
            var content = _fileService.ReadAllText(filePath);

            // Content that starts with a merge-conflict marker is rejected before any serializer
            // runs, whatever the extension, so the user gets a readable message instead of a parse
            // error.
            if (content.StartsWith("<<<<<<< HEAD", System.StringComparison.Ordinal))
            {
                throw new InvalidRunbookException("The file contains merge conflicts that must be resolved before you can open the runbook.");
            }

            var serializer = GetSerializerFromPath(filePath);

            return serializer.Deserialize(content);
        }

        public async Task<IRunbook> DeserializeFromFileAsync(string filePath)
        {
            // The whole read and parse, conflict check included, runs on the thread pool, and its
            // exceptions surface when the task is awaited.
            return await Task.Run(() => DeserializeFromFile(filePath)).ConfigureAwait(false);
        }

        public async Task<IRunbook> DeserializePublishedRunbookAsync(AutomationRunbook runbookAsset)
        {
            ArgumentNullException.ThrowIfNull(runbookAsset);

            var content = runbookAsset.Content?.Content;

            // A missing content object, null text and empty text all throw here, so callers get
            // InvalidRunbookException rather than an empty runbook.
            if (string.IsNullOrEmpty(content))
            {
                throw new InvalidRunbookException("The runbook asset does not contain any published content.");
            }

            return await DeserializeRunbookAssetAsync(runbookAsset, content).ConfigureAwait(false);
        }

        public string Serialize(IRunbook runbook, bool force = false)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            // Serializing without a path always produces the Azure graph format, with force passed
            // into its options.
            var serializer = CreateAzureRunbookSerializer(force);
            return serializer.Serialize(runbook);
        }

        public async Task<string> SerializeAsync(IRunbook runbook, bool force = false)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            var serializer = CreateAzureRunbookSerializer(force);

            return await serializer.SerializeAsync(runbook).ConfigureAwait(false);
        }

        public void SerializeToFile(IRunbook runbook, string filePath, bool force = false)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));
            Ensure.String.IsNotNullOrEmpty(filePath, nameof(filePath));

            // The extension decides the output format, so saving to a .ps1 or .py path needs a
            // ScriptedRunbook. Any other runbook makes ScriptedRunbookSerializer throw
            // ArgumentException, and nothing is written because WriteAllText runs last.
            var serializer = GetSerializerFromPath(filePath, force);
            
            var content = serializer.Serialize(runbook);

            _fileService.WriteAllText(filePath, content);
        }

        public async Task SerializeToFileAsync(IRunbook runbook, string filePath, bool force = false)
        {
            await Task.Run(() =>
                SerializeToFile(runbook, filePath, force)).ConfigureAwait(false);
        }

        /// <summary>
        /// Shared by the draft and published paths, which resolve the content before calling it.
        /// </summary>
        public async Task<IRunbook> DeserializeRunbookAssetAsync(AutomationRunbook runbookAsset, string content)
        {
            Ensure.Any.IsNotNull(runbookAsset, nameof(runbookAsset));

            // The asset's values replace whatever metadata the deserialized model carried, so the
            // asset decides the name, description, type and logging flags.
            var runbook = await DeserializeAzureRunbookAsync(runbookAsset.RunbookType, content).ConfigureAwait(false);

            runbook.Name = runbookAsset.Name;
            runbook.Description = runbookAsset.Description;
            runbook.RunbookType = runbookAsset.RunbookType;
            runbook.LogActivityTrace = runbookAsset.LogActivityTrace;
            runbook.LogProgress = runbookAsset.LogProgress;
            runbook.LogVerbose = runbookAsset.LogVerbose;
            runbook.RunbookType = runbookAsset.RunbookType;
            return runbook;
        }


        /// <summary>
        /// Works like the string overload, but the type and text come from the content object and
        /// the metadata from its Runbook property.
        /// </summary>
        public async Task<IRunbook> DeserializeRunbookAssetAsync(AutomationRunbookContent runbookContent)
        {
            Ensure.Any.IsNotNull(runbookContent);

            var runbook = runbookContent.Runbook;

            var model = await DeserializeAzureRunbookAsync(runbookContent).ConfigureAwait(false);

            model.Name = runbook.Name;
            model.Description = runbook.Description;
            model.RunbookType = runbook.RunbookType;
            model.LogActivityTrace = runbook.LogActivityTrace;
            model.LogProgress = runbook.LogProgress;
            model.LogVerbose = runbook.LogVerbose;
            model.RunbookType = runbook.RunbookType;

            return model;
        }

        /// <summary>
        /// Draft counterpart of the overload above: the draft's Runbook supplies the type and
        /// metadata, and its Content supplies the text.
        /// </summary>
        public async Task<IRunbook> DeserializeRunbookAssetAsync(AutomationRunbookDraft runbookDraft)
        {
            Ensure.Any.IsNotNull(runbookDraft);

            var runbook = runbookDraft.Runbook;

            var model = await DeserializeAzureRunbookAsync(runbookDraft).ConfigureAwait(false);

            model.Name = runbook.Name;
            model.Description = runbook.Description;
            model.RunbookType = runbook.RunbookType;
            model.LogActivityTrace = runbook.LogActivityTrace;
            model.LogProgress = runbook.LogProgress;
            model.LogVerbose = runbook.LogVerbose;
            model.RunbookType = runbook.RunbookType;

            return model;
        }

        /// <summary>
        /// A new Azure serializer is created on each call and reads ActivityStrokeColor and
        /// LinkStrokeColor from the user options at that moment. Every asset deserialization uses
        /// the default force of false.
        /// </summary>
        private AzureRunbookSerializer CreateAzureRunbookSerializer(bool force = false)
        {
            var options = new AzureSerializerOptions
            {
                ActivityStrokeColor = _userOptions.ActivityStrokeColor,
                LinkStrokeColor = _userOptions.LinkStrokeColor,
                Force = force
            };
            return new AzureRunbookSerializer(_discoveryService, options);
        }

        private async Task<IRunbook> DeserializeAzureRunbookAsync(
            AutomationRunbookType runbookType,
            string content)
        {
            // Scripted runbook types skip parsing: the content becomes the Script unchanged, so
            // any footer text in it stays part of the script. Only graphical types go to the Azure
            // serializer.
            if (runbookType.IsScripted())
            {
                return new ScriptedRunbook(null)
                {
                    Script = content
                };
            }

            var serializer = CreateAzureRunbookSerializer();
            return await serializer.DeserializeAsync(content).ConfigureAwait(false);
        }

        private async Task<IRunbook> DeserializeAzureRunbookAsync(AutomationRunbookContent runbookContent)
        {
            var runbookType = runbookContent.Runbook.RunbookType;

            if (runbookType.IsScripted())
            {
                return new ScriptedRunbook(null)
                {
                    Script = runbookContent.Content
                };
            }

            var serializer = CreateAzureRunbookSerializer();
            return await serializer.DeserializeAsync(runbookContent.Content).ConfigureAwait(false);
        }

        private async Task<IRunbook> DeserializeAzureRunbookAsync(AutomationRunbookDraft runbookDraft)
        {
            var runbookType = runbookDraft.Runbook.RunbookType;

            if (runbookType.IsScripted())
            {
                return new ScriptedRunbook(null)
                {
                    Script = runbookDraft.Content
                };
            }

            var serializer = CreateAzureRunbookSerializer();
            return await serializer.DeserializeAsync(runbookDraft.Content).ConfigureAwait(false);
        }

        /// <summary>
        /// Selects an appropriate serializer based on the file extension
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="force">Force deserialization with invalid file format</param>
        private RunbookSerializerBase GetSerializerFromPath(string filePath, bool force = false)
        {
            // Path.GetExtension returns an empty string when the name has no extension, so a path
            // like 'runbooks/deploy' is rejected here.
            var extension = Path.GetExtension(filePath);

            if (string.IsNullOrEmpty(extension))
            {
                throw new InvalidRunbookException($"The file '{filePath}' is not valid runbook file.");
            }

            // Matching ignores case through ToUpperInvariant, so 'Deploy.Ps1' maps to PowerShell
            // and 'job.py' maps to Python3. Any unlisted extension, such as '.txt', falls back to
            // a PowerShell scripted serializer, and only the .graphrunbook branch uses force.
            return extension.ToUpperInvariant() switch
            {
                ".GRAPHRUNBOOK" => CreateAzureRunbookSerializer(force),
                ".RUNBOOK" => new LocalRunbookSerializer(),
                ".PS1" => new ScriptedRunbookSerializer(AutomationRunbookType.PowerShell),
                ".PY" => new ScriptedRunbookSerializer(AutomationRunbookType.Python3),
                _ => new ScriptedRunbookSerializer(AutomationRunbookType.PowerShell),
            };
        }
    }
}
