/*
 * Runs the discovery process as a named-pipe client that serves one request at a time. Main
 * connects to the pipe named by the first argument, switches it to message mode and hands it to
 * RunMessageLoop, which reads a JSON DiscoveryRequest, builds the matching DiscoveryCommand, runs
 * it and writes the serialized DiscoveryResponse back as one message. A single DiscoveryCache
 * lives for the whole process and is handed to the commands that take it, so cached types,
 * assemblies and other results carry over between requests. The loop ends on a shutdown request, a
 * closed pipe or an I/O error.
 */
using System;
using System.IO.Pipes;
using System.Management.Automation;
using System.Text;
using Evmeto.RunbookStudio.Discovery.Core;
using Evmeto.RunbookStudio.Discovery.Properties;
using Evmeto.RunbookStudio.Shared.Discovery;
using Evmeto.RunbookStudio.Shared.Models;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Discovery
{
    public static class Program
    {
        private const string ShutdownCommand = "shutdown";
        private const int ConnectTimeoutMilliseconds = 10000;

        public static int Main(string[] args)
        {
            // The pipe name is required; exit code -1 signals both this and any fatal error below,
            // and 0 only a normal end of the loop.
            if (args.Length == 0 || string.IsNullOrWhiteSpace(args[0]))
            {
                Console.Error.WriteLine("Missing required pipe name argument.");
                return -1;
            }

            var pipeName = args[0];
            var cache = new DiscoveryCache();

            try
            {
                // The server name "." means the pipe is on the local machine.
                using (var pipe = new NamedPipeClientStream(
                           ".",
                           pipeName,
                           PipeDirection.InOut,
                           PipeOptions.None))
                {
                    // Connect throws TimeoutException if no server accepts within 10 seconds,
                    // which the catch below turns into exit code -1. ReadMode can only be set once
                    // connected, so it must follow Connect; message mode lets ReadMessage detect
                    // where each request ends.
                    pipe.Connect(ConnectTimeoutMilliseconds);
                    pipe.ReadMode = PipeTransmissionMode.Message;
                    RunMessageLoop(pipe, cache);
                }

                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Fatal error in discovery process: " + ex.Message);
                return -1;
            }
        }

        private static DiscoveryCommand CreateCommand(DiscoveryRequest request, DiscoveryCache cache)
        {
            // Matching is case-insensitive because the name is lower-cased before the switch;
            // shutdown is handled in RunMessageLoop and never reaches here.
            var commandName = request.CommandName.ToLowerInvariant();

            switch (commandName)
            {
                case "get-system-id":
                    return new GetSystemIdCommand();

                case "get-type-info":
                    // get-type-info passes RequestData through as the raw type name, while the
                    // cases below parse it as JSON.
                    return new GetTypeInformationCommand(request.RequestData, cache);

                case "list-modules":
                    return new GetModulesCommand();

                case "get-command":
                    var getCommandParameters = JsonConvert.DeserializeObject<GetCommandRequest>(request.RequestData);

                    return new GetCommandCommand(cache)
                    {
                        ModuleName = getCommandParameters.ModuleName,
                        CommandName = getCommandParameters.CommandName,
                    };

                case "design":
                    var designActivityParameters = JsonConvert.DeserializeObject<DesignActivityRequest>(request.RequestData);

                    return new DesignActivityCommand(cache)
                    {
                        ModulePath = designActivityParameters.ModulePath,
                        ActivityName = designActivityParameters.ActivityName,
                        Configuration = designActivityParameters.Configuration,
                        ChangedProperty = designActivityParameters.ChangedProperty,
                        DiscoveryClassName = designActivityParameters.DiscoveryClassName,
                    };

                case "finalize":
                    // For finalize, TypeNameHandling.Auto lets the JSON name concrete types with
                    // $type where a value differs from its declared type, RoundtripKind keeps each
                    // DateTime's kind, and floating-point numbers are read as decimal so their
                    // digits are kept as written.
                    var settings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Auto,
                        DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                        FloatParseHandling = FloatParseHandling.Decimal,
                    };

                    var finalizeParameters = JsonConvert.DeserializeObject<FinalizeActivityRequest>(request.RequestData, settings);

                    return new FinalizeActivityCommand(cache)
                    {
                        ModulePath = finalizeParameters.ModulePath,
                        Configuration = finalizeParameters.Configuration,
                        IsSplatEnabled = finalizeParameters.IsSplatEnabled,
                        ActivityDefinition = finalizeParameters.ActivityDefinition,
                        DiscoveryClassName = finalizeParameters.DiscoveryClassName,
                    };

                default:
                    // An unknown name throws; DispatchCommand turns this into an error response.
                    throw new InvalidOperationException("Unknown command: " + request.CommandName);
            }
        }

        private static DiscoveryResponse DispatchCommand(DiscoveryRequest request, DiscoveryCache cache)
        {
            // Any exception from building or running a command is written to standard error and
            // returned as an error response, so one failing request does not stop the loop.
            try
            {
                var command = CreateCommand(request, cache);
                return command.Run();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Failed to dispatch command: " + ex.Message);
                return DiscoveryResponse.CreateError(ex.Message);
            }
        }

        private static string ReadMessage(PipeStream pipe)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // A message longer than the 4096-byte buffer arrives over several reads, and
                // IsMessageComplete stays false until its last part is read. Decoding only after
                // all bytes are gathered keeps UTF-8 characters that span two reads intact.
                var buffer = new byte[4096];

                do
                {
                    int bytesRead = pipe.Read(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                    {
                        // Pipe closed.
                        return null;
                    }
                    stream.Write(buffer, 0, bytesRead);
                }
                while (!pipe.IsMessageComplete);

                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static void RunMessageLoop(PipeStream pipe, DiscoveryCache cache)
        {
            while (true)
            {
                string json;
                try
                {
                    // An IOException while reading, as when the other end breaks the pipe, ends
                    // the loop quietly like a clean close.
                    json = ReadMessage(pipe);
                }
                catch (System.IO.IOException)
                {
                    break;
                }

                if (json == null)
                {
                    break;
                }

                // Deserializing is outside any try, so a malformed request escapes to Main and
                // ends the process with -1.
                var request = JsonConvert.DeserializeObject<DiscoveryRequest>(json);

                // The shutdown check is case-insensitive and sends no reply.
                if (ShutdownCommand.Equals(request.CommandName, StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }

                // Requests are handled strictly in turn: one response is written before the next
                // request is read.
                var response = DispatchCommand(request, cache);
                var responseText = JsonConvert.SerializeObject(response);

                try
                {
                    WriteMessage(pipe, responseText);
                }
                catch (System.IO.IOException)
                {
                    break;
                }
            }
        }

        private static void WriteMessage(PipeStream pipe, string message)
        {
            // The whole response goes out in one Write, so on a message-mode pipe it forms a
            // single message; Flush pushes it out before the loop blocks on the next read.
            var bytes = Encoding.UTF8.GetBytes(message);
            pipe.Write(bytes, 0, bytes.Length);
            pipe.Flush();
        }
    }
}
