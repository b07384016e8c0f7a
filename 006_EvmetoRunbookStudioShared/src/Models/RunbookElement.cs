using System;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Represents a node on the designer canvas
    /// </summary>
    public abstract class RunbookElement
    {
        /// <summary>
        /// New elements get a fresh GUID when no id is given and start enabled.
        /// </summary>
        protected RunbookElement(string id = null)
        {
            Id = id ?? Guid.NewGuid().ToString();
            IsEnabled = true;
        }

        /// <summary>
        /// The copy keeps the same Id and leaves Runbook unset, so it has to be attached to a
        /// runbook again.
        /// </summary>
        protected RunbookElement(RunbookElement other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            Id = other.Id;
            Name = other.Name;
            Description = other.Description;
            StrokeColor = other.StrokeColor;
            IsEnabled = other.IsEnabled;
        }

        /// <summary>
        /// Each concrete element returns a deep enough copy of itself through its own copy
        /// constructor.
        /// </summary>
        public abstract RunbookElement Copy();

        /// <summary>
        /// Unique identifier
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Specifies whether the object is enabled
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Name for the element
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Runbook activity
        /// </summary>
        [JsonIgnore]
        public IGraphicalRunbook Runbook { get; set; }

        /// <summary>
        /// Color used when rendering the border of the control
        /// </summary>
        public string StrokeColor { get; set; }

        /// <summary>
        /// Gets the display name for the element
        /// </summary>
        /// <returns>Element name</returns>
        public override string ToString()
        {
            // Shows the name, which defaults to an empty string.
            return Name;
        }
    }
}
