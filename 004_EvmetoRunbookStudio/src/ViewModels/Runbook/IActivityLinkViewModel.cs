using Infragistics.Controls.Charts;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// Provides an interface for interacting with activity links.
    /// </summary>
    public interface IActivityLinkViewModel : IRunbookElementViewModel
    {
        /// <summary>
        /// Gets or sets the id of the child activity.
        /// </summary>
        /// <remarks>This is used by the merge helpers to find target parents.</remarks>
        string ChildActivityId { get; set; }

        /// <summary>
        /// Gets or sets the Child Anchor
        /// <remarks>This is used by the merge helpers to set the correct drawing anchors.</remarks>
        /// </summary>
        string ChildActivityPoint { get; set; }

        /// <summary>
        /// Gets or sets the condtions on which to trigger following this link.
        /// </summary>
        ConditionalExpression Condition { get; set; }

        /// <summary>
        /// Gets the connection type.
        /// </summary>
        DiagramConnectionType ConnectionType { get; set; }

        /// <summary>
        /// Gets or sets the Stream
        /// </summary>
        LinkStreamType LinkStreamType { get; set; }

        /// <summary>
        /// Gets the current link type.
        /// </summary>
        LinkType LinkType { get; set; }

        /// <summary>
        /// Gets the model object.
        /// </summary>
        ActivityLink Model { get; }

        /// <summary>
        /// Gets or sets the id of the parent activity.
        /// </summary>
        /// <remarks>This is used by the merge helpers to find child parents.</remarks>
        string ParentActivityId { get; set; }

        /// <summary>
        /// Gets or sets the Parent Anchor
        /// <remarks>This is used by the merge helpers to set the correct drawing anchors.</remarks>
        /// </summary>
        string ParentActivityPoint { get; set; }

        /// <summary>
        /// Gets the child activity.
        /// </summary>
        IActivityViewModel GetChild();

        /// <summary>
        /// Gets the parent activity.
        /// </summary>
        IActivityViewModel GetParent();
    }
}
