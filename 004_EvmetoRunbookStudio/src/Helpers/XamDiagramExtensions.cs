/*
 * Helpers for a diagram control that decide which side of a node each visible connection attaches
 * to. Geometry tests compare node bounding boxes across a fixed gap to tell whether a connection
 * points up, down, left or right. The Adjust methods move a connection's start or end point name
 * to another side, but only when that side is free. The Can methods enforce this by consulting the
 * node's visible connections, so a start is not moved onto a side where an incoming connection
 * ends, nor an end onto a side an outgoing connection starts from. The Adjust methods do not check
 * direction themselves; they act only on the current point names.
 */
using Infragistics.Controls.Charts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ensure = EnsureThat.Ensure;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// The side names serve both as connection point names written to connections and as the values
    /// compared against them; Left is not public, so outside code cannot refer to it through this
    /// class.
    /// </summary>
    internal static class XamDiagramExtensions
    {
        /// <summary>
        /// Returns a string representing the right side of the node.
        /// </summary>
        public const string Right = "Right";
        /// <summary>
        /// Returns a string representing the top side of the node.
        /// </summary>
        public const string Top = "Top";
        /// <summary>
        /// Returns a string representing the bottom side of the node.
        /// </summary>
        public const string Bottom = "Bottom";
        /// <summary>
        /// Returns a string representing the left side of the node.
        /// </summary>
        const string Left = "Left";

        /// <summary>
        /// The minimum gap, in diagram position units, that must separate two bounding boxes before
        /// one counts as above, below, left or right of the other. When boxes are closer than this,
        /// both opposite tests return false.
        /// </summary>
        const double ConnectionBuffer = 10.0;

        /// <summary>
        /// Ensures the "start" of the connection is offset from the bottom or the "end" is offset from the top.
        /// </summary>
        public static void AdjustPointingDown(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            // Only a start sitting on Top is moved; a start on Left or Right stays put. The move
            // also requires that the start node has no visible incoming connection already ending
            // at Bottom.
            if (connection.StartsFromTop() &&
                connection.CanStartFromBottom())
            {
                connection.StartNodeConnectionPointName = Bottom;
            }

            // Likewise, only an end on Bottom moves to Top, and only if the end node has no
            // visible outgoing connection starting from Top. The two checks are independent, so
            // one end may move while the other does not.
            if (connection.EndsAtBottom() &&
                connection.CanEndAtTop())
            {
                connection.EndNodeConnectionPointName = Top;
            }
        }

        /// <summary>
        /// Ensures the "start" of the connection is offset from the left or the "end" is offset from the right.
        /// </summary>
        public static void AdjustPointingLeft(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            // This mirrors the downward case on the horizontal axis. A start on Right moves to
            // Left when the start node has no incoming connection ending at Left.
            if (connection.StartsFromRight() &&
                connection.CanStartFromLeft())
            {
                connection.StartNodeConnectionPointName = Left;
            }

            // An end on Left moves to Right only when the end node has no outgoing connection
            // starting at Right.
            if (connection.EndsAtLeft() &&
                connection.CanEndAtRight())
            {
                connection.EndNodeConnectionPointName = Right;
            }
        }

        /// <summary>
        /// Ensures the "start" of the connection is offset from the right or the "end" is offset from the left.
        /// </summary>
        public static void AdjustPointingRight(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            // A start on Left moves to Right, facing an end node that lies further right, provided
            // no incoming connection on the start node ends at Right.
            if (connection.StartsFromLeft() &&
                connection.CanStartFromRight())
            {
                connection.StartNodeConnectionPointName = Right;
            }

            // An end on Right moves to Left unless the end node already has an outgoing connection
            // starting from Left.
            if (connection.EndsAtRight() &&
                connection.CanEndAtLeft())
            {
                connection.EndNodeConnectionPointName = Left;
            }
        }

        /// <summary>
        /// Ensures the "start" of the connection is offset from the top or the "end" is offset from the bottom.
        /// </summary>
        public static void AdjustPointingUp(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            // A start on Bottom moves to Top only if the start node has no incoming connection
            // ending at Top.
            if (connection.StartsFromBottom() &&
                connection.CanStartFromTop())
            {
                connection.StartNodeConnectionPointName = Top;
            }

            // An end on Top moves to Bottom only if the end node has no outgoing connection
            // starting from Bottom.
            if (connection.EndsAtTop() &&
                connection.CanEndAtBottom())
            {
                connection.EndNodeConnectionPointName = Bottom;
            }
        }

        public static bool CanEndAtBottom(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            // Delegates to the end node. A connection without an EndNode fails the null check
            // inside CanEndConnectionAt and throws, rather than returning false.
            return connection.EndNode.CanEndConnectionAt(Bottom);
        }

        public static bool CanEndAtLeft(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            // Same delegation with the Left name; the result depends only on the end node's
            // outgoing connections, not on this connection.
            return connection.EndNode.CanEndConnectionAt(Left);
        }

        public static bool CanEndAtRight(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            return connection.EndNode.CanEndConnectionAt(Right);
        }

        public static bool CanEndAtTop(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            return connection.EndNode.CanEndConnectionAt(Top);
        }

        public static bool CanStartFromBottom(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            // Same pattern for the start node: StartNode must be set, or CanStartConnectionFrom
            // throws.
            return connection.StartNode.CanStartConnectionFrom(Bottom);
        }

        public static bool CanStartFromLeft(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            // Asks whether the start node has an incoming connection ending at Left; if so, a
            // start cannot move there.
            return connection.StartNode.CanStartConnectionFrom(Left);
        }

        public static bool CanStartFromRight(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            return connection.StartNode.CanStartConnectionFrom(Right);
        }

        public static bool CanStartFromTop(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            return connection.StartNode.CanStartConnectionFrom(Top);
        }

        public static bool EndsAtBottom(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            // Uses an ordinal, case-sensitive comparison, so a point name that differs only in
            // case, or a null name, gives false.
            return Bottom.Equals(connection.EndNodeConnectionPointName, StringComparison.Ordinal);
        }

        public static bool EndsAtLeft(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            // A connection whose end point name was never set is not treated as ending on any
            // side.
            return Left.Equals(connection.EndNodeConnectionPointName, StringComparison.Ordinal);
        }

        public static bool EndsAtRight(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            return Right.Equals(connection.EndNodeConnectionPointName, StringComparison.Ordinal);
        }

        public static bool EndsAtTop(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            return Top.Equals(connection.EndNodeConnectionPointName, StringComparison.Ordinal);
        }

        public static bool IsPointingDown(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            // Unlike the Can methods, a connection missing either node is reported as not pointing
            // in any direction instead of throwing.
            if (connection.EndNode == null || connection.StartNode == null)
            {
                return false;
            }
            // Down means the start node's box lies wholly above the end node's, with more than
            // ConnectionBuffer between them; see the trace in IsAbove.
            return connection.StartNode.IsAbove(connection.EndNode);
        }

        public static bool IsPointingLeft(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            if (connection.EndNode == null || connection.StartNode == null)
            {
                return false;
            }
            // Pointing left means the start node sits to the right of the end node, so the line
            // travels leftward.
            return connection.StartNode.IsRightOf(connection.EndNode);
        }

        public static bool IsPointingRight(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            if (connection.EndNode == null || connection.StartNode == null)
            {
                return false;
            }
            // Pointing right means the start node lies wholly left of the end node, beyond the
            // buffer gap.
            return connection.StartNode.IsLeftOf(connection.EndNode);
        }

        public static bool IsPointingUp(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            if (connection.EndNode == null || connection.StartNode == null)
            {
                return false;
            }
            // Pointing up means the start node lies below the end node, so the line travels
            // upward.
            return connection.StartNode.IsBelow(connection.EndNode);
        }

        public static bool StartsFromBottom(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            return Bottom.Equals(connection.StartNodeConnectionPointName, StringComparison.Ordinal);
        }

        public static bool StartsFromLeft(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            // As with the end tests, the comparison is exact and case-sensitive against the
            // private Left name.
            return Left.Equals(connection.StartNodeConnectionPointName, StringComparison.Ordinal);
        }

        public static bool StartsFromRight(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            return Right.Equals(connection.StartNodeConnectionPointName, StringComparison.Ordinal);
        }

        public static bool StartsFromTop(this DiagramConnection connection)
        {
            Ensure.Any.IsNotNull(connection, nameof(connection));

            return Top.Equals(connection.StartNodeConnectionPointName, StringComparison.Ordinal);
        }

        public static bool CanEndConnectionAt(this DiagramNode node, string connectionPointName)
        {
            Ensure.Any.IsNotNull(node, nameof(node));
            Ensure.String.IsNotNullOrEmpty(connectionPointName, nameof(connectionPointName));

            Ensure.Any.IsNotNull(node, nameof(node));
            Ensure.String.IsNotNullOrEmpty(connectionPointName, nameof(connectionPointName));

            // An end point is free unless one of this node's visible outgoing connections already
            // starts there. Other incoming connections ending at the same point do not count, so
            // several ends may share a side. For example, if an outgoing connection starts at
            // Bottom, CanEndConnectionAt(Bottom) is false but CanEndConnectionAt(Top) is true.
            return !node.GetOutgoingConnections().Any(
                connection => connectionPointName.Equals(connection.StartNodeConnectionPointName, StringComparison.Ordinal));
        }

        public static bool CanStartConnectionFrom(this DiagramNode node, string connectionPointName)
        {
            Ensure.Any.IsNotNull(node, nameof(node));
            Ensure.String.IsNotNullOrEmpty(connectionPointName, nameof(connectionPointName));

            // This is the mirror rule: a start point is blocked only by a visible incoming
            // connection ending there, and other outgoing starts on that side do not block it.
            return !node.GetIncomingConnections().Any(
                connection => connectionPointName.Equals(connection.EndNodeConnectionPointName, StringComparison.Ordinal));
        }

        /// <summary>
        /// Get a list of all connections attachments to the given node (source or target).
        /// </summary>
        public static IEnumerable<DiagramConnection> GetConnections(this XamDiagram diagram, DiagramNode node)
        {
            Ensure.Any.IsNotNull(diagram, nameof(diagram));
            Ensure.Any.IsNotNull(node, nameof(node));

            // Matches the node as either start or end, so a connection from the node to itself is
            // returned once. The query is deferred and re-reads the diagram each time it is
            // enumerated.
            return diagram.GetConnections().Where(
                connection => connection.StartNode == node || connection.EndNode == node);
        }

        /// <summary>
        /// Get a list of all connections available on the diagram.
        /// </summary>
        public static IEnumerable<DiagramConnection> GetConnections(this XamDiagram diagram)
        {
            Ensure.Any.IsNotNull(diagram, nameof(diagram));

            // Only Visible connections count. Hidden or Collapsed connections are skipped, so they
            // neither appear in these lists nor block a side in the Can methods.
            return diagram.Items.OfType<DiagramConnection>()
                .Where(connection => connection.Visibility == Visibility.Visible);
        }

        /// <summary>
        /// Get a list of connections that end on this node.
        /// </summary>
        public static IEnumerable<DiagramConnection> GetIncomingConnections(this DiagramNode node)
        {
            Ensure.Any.IsNotNull(node, nameof(node));

            // Searches the diagram the node belongs to. A node with no Diagram passes null into
            // GetConnections, whose null check then throws.
            return node.Diagram.GetConnections().Where(x => x.EndNode == node);
        }

        /// <summary>
        /// Get a list of connections that start on this node.
        /// </summary>
        public static IEnumerable<DiagramConnection> GetOutgoingConnections(this DiagramNode node)
        {
            Ensure.Any.IsNotNull(node, nameof(node));

            // Same source as the incoming list, filtered on StartNode, so visibility rules apply
            // here too.
            return node.Diagram.GetConnections().Where(x => x.StartNode == node);
        }

        /// <summary>
        /// Reports whether or not this DiagramNode's bounding box is above the top of the other's.
        /// </summary>
        /// <example>
        /// +----------+
        /// |          |
        /// | THIS     |
        /// |          |
        /// +----------+
        ///      |
        ///      V
        /// +----------+
        /// |          |
        /// |          |
        /// |  OTHER   |
        /// |          |
        /// |          |
        /// +----------+
        /// </example>
        public static bool IsAbove(this DiagramNode node, DiagramNode other)
        {
            Ensure.Any.IsNotNull(node, nameof(node));
            Ensure.Any.IsNotNull(other, nameof(other));

            // Position is treated as the top-left corner, with Y growing downward. For example, a
            // node at Y 0 with height 50 is above another only when that node's Y is greater than
            // 60; at Y 60 this returns false.
            return node.Position.Y + node.ActualHeight + ConnectionBuffer < other.Position.Y;
        }

        /// <summary>
        /// Reports whether or not this DiagramNode's bounding box is below the bottom of the other's.
        /// </summary>
        /// <example>
        /// +----------+
        /// |          |
        /// | OTHER    |
        /// |          |
        /// +----------+
        ///      |
        ///      V
        /// +----------+
        /// |          |
        /// |          |
        /// |  THIS    |
        /// |          |
        /// |          |
        /// +----------+
        /// </example>
        public static bool IsBelow(this DiagramNode node, DiagramNode other)
        {
            Ensure.Any.IsNotNull(node, nameof(node));
            Ensure.Any.IsNotNull(other, nameof(other));

            // Same test with the roles swapped: if the other node is at Y 0 with height 50, this
            // node's Y must exceed 60.
            return other.Position.Y + other.ActualHeight + ConnectionBuffer < node.Position.Y;
        }

        /// <summary>
        /// Reports whether or not this DiagramNode's bounding box is to the left of the other's.
        /// </summary>
        /// <example>
        /// +----------+      +----------+
        /// |          |      |          |
        /// | THIS     |  >   |          |
        /// |          |      |  OTHER   |
        /// +----------+      |          |
        ///                   +----------+
        /// </example>
        public static bool IsLeftOf(this DiagramNode node, DiagramNode other)
        {
            Ensure.Any.IsNotNull(node, nameof(node));
            Ensure.Any.IsNotNull(other, nameof(other));

            // Horizontal version: a node at X 100 with width 80 is left of another only when that
            // node's X exceeds 190.
            return node.Position.X + node.ActualWidth + ConnectionBuffer < other.Position.X;
        }

        /// <summary>
        /// Reports whether or not this DiagramNode's bounding box is to the right of the other's.
        /// </summary>
        /// <example>
        /// +----------+      +----------+
        /// |          |      |          |
        /// | OTHER    |  >   |          |
        /// |          |      |  THIS    |
        /// +----------+      |          |
        ///                   +----------+
        /// </example>
        public static bool IsRightOf(this DiagramNode node, DiagramNode other)
        {
            Ensure.Any.IsNotNull(node, nameof(node));
            Ensure.Any.IsNotNull(other, nameof(other));

            // Roles swapped: with the other node at X 100 and width 80, this node's X must exceed
            // 190.
            return other.Position.X + other.ActualWidth + ConnectionBuffer < node.Position.X;
        }
    }
}
