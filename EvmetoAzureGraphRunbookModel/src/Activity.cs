using Evmeto.Azure.GraphRunbook.Model.ExecutableView;

namespace Evmeto.Azure.GraphRunbook.Model
{
    /// <summary>
    /// Base of all graph runbook activities: identity, place on the canvas and checkpointing.
    /// </summary>
    public abstract class Activity : IActivity
    {
        protected Activity(string name, string entityId)
        {
            Name = name;
            EntityId = entityId;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Id that links name as their source and destination.
        /// </summary>
        public string EntityId { get; private set; }

        public string Description { get; set; }

        public int PositionX { get; set; }

        public int PositionY { get; set; }

        public bool CheckpointAfter { get; set; }

        public abstract void Accept(IActivityVisitor visitor);
    }
}
