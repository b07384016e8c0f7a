/*
 * Reads and writes scripted runbooks as plain script text, followed by an optional comment-block
 * footer that holds Base64-encoded JSON of ScriptedRunbookInfo. Deserialize goes through the text
 * line by line and splits it into script and footer. It applies the footer metadata only when the
 * footer is complete and parses; otherwise the runbook keeps its defaults and the configured
 * RunbookType. Serialize requires a ScriptedRunbook and writes the script, a blank line and a
 * newly built footer.
 */
using System;
using System.IO;
using System.Text;
using EnsureThat;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Serialization
{
    /// <summary>
    /// Reads or writes a runbook in scripted runbook (PowerShell) format
    /// </summary>
    public sealed class ScriptedRunbookSerializer : RunbookSerializerBase
    {
        private const int MaxLineLength = 80;
        private const string BeginFooter = "<# BEGIN RUNBOOK STUDIO FOOTER";
        private const string EndFooter = "END RUNBOOK STUDIO FOOTER #>";

        /// <summary>
        /// Becomes the type of each deserialized runbook unless a valid footer supplies its own.
        /// </summary>
        public AutomationRunbookType RunbookType { get; set; }

        public ScriptedRunbookSerializer(AutomationRunbookType runbookType)
        {
            RunbookType = runbookType;
        }

        public override IRunbook Deserialize(string content)
        {
            var runbook = new ScriptedRunbook(null) {RunbookType = RunbookType};

            var scriptBuilder = new StringBuilder();
            var footerBuilder = new StringBuilder();

            var isFooter = false;

            using var stringReader = new StringReader(content);

            while (true)
            {
                var line = stringReader.ReadLine();

                if (line is null)
                {
                    break;
                }

                if (isFooter)
                {
                    // There is a footer, and we're in it. Whee. We should expect the footer after the script.

                    // End of footer, do the deserialize and break loop. No footer means no metadata, so just 
                    // use default values, which will be done by initiliasing the Runbook object.
                    if (line.Equals(EndFooter, StringComparison.Ordinal))
                    {
                        // A footer that is empty or fails JSON parsing leaves the defaults in
                        // place. Either way reading stops here, so any lines after the end marker
                        // are dropped.
                        if (!TryDeserializeFooter(footerBuilder.ToString(), out var info) || info is null)
                        {
                            break;
                        }

                        runbook.Id = info.Id;
                        runbook.Name = info.Name;
                        runbook.Description = info.Description;
                        runbook.LogActivityTrace = info.LogActivityTrace;
                        runbook.LogProgress = info.LogProgress;
                        runbook.LogVerbose = info.LogVerbose;
                        runbook.RunbookType = info.RunbookType;

                        break;
                    }

                    footerBuilder.AppendLine(line);

                    continue;
                }

                // Check for beginning of footer. There will be no footer if this is a script
                // we didn't write, which is fine.
                if (line.Equals(BeginFooter, StringComparison.Ordinal))
                {
                    // The marker line itself is skipped. It must match the whole line exactly, so
                    // an indented marker stays in the script.
                    isFooter = true;
                    continue;
                }

                scriptBuilder.AppendLine(line);
            }

            // Trimming trailing whitespace removes the blank line that Serialize puts before the
            // footer. If the end marker never appears, the collected footer is discarded and only
            // the script is kept.
            runbook.Script = scriptBuilder.ToString().TrimEnd();

            return runbook;
        }

        public override string Serialize(IRunbook runbook)
        {
            if (runbook is not ScriptedRunbook scriptedRunbook)
            {
                throw new ArgumentException("The runbook is not a scripted runbook");
            }

            var result = new StringBuilder();
            // Appending a null Script writes only a line break.
            result.AppendLine(scriptedRunbook.Script);
            result.AppendLine();

            AppendFooter(runbook, result);

            return result.ToString();
        }

        private static void AppendFooter(IRunbook runbook, StringBuilder result)
        {
            // The Base64 blob goes to SplitIntoLines together with MaxLineLength (80) before it is
            // placed between the markers.
            var lines = StringExtensions.SplitIntoLines(GetMetadataBlob(runbook), MaxLineLength);

            result.AppendLine(BeginFooter);
            result.Append(lines);
            // Ends the last blob line so that the end marker sits on its own line, which
            // Deserialize needs in order to match it exactly.
            result.AppendLine();
            result.AppendLine(EndFooter);
        }

        private static string GetMetadataBlob(IRunbook runbook)
        {
            var info = new ScriptedRunbookInfo(runbook);

            // Base64 encoding keeps the JSON free of characters such as '#' and '>', so the
            // metadata can never close the comment block early.
            var serialized = JsonConvert.SerializeObject(info);
            return serialized.ToBase64String();
        }

        private static bool TryDeserializeFooter(string footer, out ScriptedRunbookInfo? result)
        {
            if (footer.IsNullOrEmpty())
            {
                result = null;
                return false;
            }

            try
            {
                // Only JsonException is caught, so malformed JSON becomes a false result.
                var serialized = footer.FromBase64String();
                result = JsonConvert.DeserializeObject<ScriptedRunbookInfo>(serialized);
                return true;
            }
            catch (JsonException)
            {
                result = null;
                return false;
            }
        }
    }
}
