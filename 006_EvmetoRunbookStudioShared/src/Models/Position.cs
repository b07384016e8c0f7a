using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Represents a position on a screen. Though not physically exposed by Orchestrator, a runbook
    /// diagram may be rendered on the console and follows the link and way points stored on Orchestrator to
    /// display the path.
    /// </summary>
    public struct Position
    {
        /// <summary>
        /// Constructs an empty position
        /// </summary>
        [JsonConstructor]
        public Position(double x, double y)
        {
            // The JSON names are lower-case "x" and "y" through the JsonProperty attributes below.
            X = x;
            Y = y;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public Position(Position other)
        {
            // Position is a struct, so plain assignment already copies; this constructor only
            // makes the copy explicit.
            X = other.X;
            Y = other.Y;
        }

        /// <summary>
        /// X-coordinate
        /// </summary>
        [JsonProperty("x")]
        public double X { get; set; }

        /// <summary>
        /// Y-coordinate
        /// </summary>
        [JsonProperty("y")]
        public double Y { get; set; }

        /// <summary>
        /// Provides a friendly string representation
        /// </summary>
        /// <returns>Position values in the form (x, y)</returns>
        public override string ToString()
        {
            // Uses the current culture, so the decimal separator may differ between machines, e.g.
            // "(1.5, 2)" or "(1,5, 2)".
            return string.Format("({0}, {1})", X, Y);
        }
    }
}
