/*
 * Records a directed edge between two activities as their entity ids, with an optional link kind,
 * stream, condition and description. The ids and link type are fixed once a constructor runs; the
 * rest can be set afterwards.
 */
using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
using Newtonsoft.Json;

namespace Evmeto.Azure.GraphRunbook.Model
{
    /// <summary>
    /// Joins two activities by their entity ids.
    /// </summary>
    public sealed class Link
    {
        /// <summary>
        /// The reader builds links through this constructor, matching its parameters to the stored
        /// ids and link type by name.
        /// </summary>
        [JsonConstructor]
        public Link(string sourceActivityEntityId, string destinationActivityEntityId, LinkType linkType = LinkType.Standard)
        {
            SourceActivityEntityId = sourceActivityEntityId;
            DestinationActivityEntityId = destinationActivityEntityId;
            LinkType = linkType;
        }

        /// <summary>
        /// Reads EntityId from both activities, so neither may be null.
        /// </summary>
        public Link(IActivity source, IActivity destination, LinkType linkType = LinkType.Standard)
            : this(source.EntityId, destination.EntityId, linkType)
        {
        }

        public string SourceActivityEntityId { get; private set; }

        public string DestinationActivityEntityId { get; private set; }

        public LinkType LinkType { get; private set; }

        public LinkStreamType LinkStreamType { get; set; }

        public Condition Condition { get; set; }

        public string Description { get; set; }
    }
}
