// Stand-in for the control library's rich text document nodes (NodeBase, DocumentRootNode, BodyNode,
// ParagraphNode, RunNode, TextNode, NodeData). Nodes hold their children and text; a document is a
// root node with a body of paragraphs whose runs carry text and character settings.
using System.Collections.ObjectModel;
using System.Text;

namespace Infragistics.Documents.RichText
{
    public abstract class NodeBase
    {
        protected NodeBase()
        {
            ChildNodes = new NodeCollection(this);
        }

        public NodeCollection ChildNodes { get; }

        internal NodeBase Parent { get; set; }

        /// <summary>The document this node belongs to, found through its root; null while detached.</summary>
        internal virtual RichTextDocument Document => Parent?.Document;

        internal virtual void AppendText(StringBuilder text)
        {
            foreach (NodeBase child in ChildNodes)
                child.AppendText(text);
        }
    }

    /// <summary>Child nodes of a node; adding or removing one tells the owning document.</summary>
    public sealed class NodeCollection : Collection<NodeBase>
    {
        private readonly NodeBase _owner;

        internal NodeCollection(NodeBase owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, NodeBase item)
        {
            CoreUtilities.ValidateNotNull(item, "item");
            base.InsertItem(index, item);
            item.Parent = _owner;
            _owner.Document?.OnNodesChanged();
        }

        protected override void SetItem(int index, NodeBase item)
        {
            CoreUtilities.ValidateNotNull(item, "item");
            this[index].Parent = null;
            base.SetItem(index, item);
            item.Parent = _owner;
            _owner.Document?.OnNodesChanged();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
            _owner.Document?.OnNodesChanged();
        }

        protected override void ClearItems()
        {
            foreach (NodeBase node in this)
                node.Parent = null;
            base.ClearItems();
            _owner.Document?.OnNodesChanged();
        }
    }

    public sealed class DocumentRootNode : NodeBase
    {
        private readonly RichTextDocument _document;

        internal DocumentRootNode(RichTextDocument document)
        {
            _document = document;
            Body = new BodyNode();
            ChildNodes.Add(Body);
        }

        public BodyNode Body { get; }

        public DocumentSettings Settings { get; set; }

        internal override RichTextDocument Document => _document;
    }

    public sealed class BodyNode : NodeBase
    {
    }

    /// <summary>A paragraph; its text is that of its runs followed by a paragraph mark ('\n').</summary>
    public class ParagraphNode : NodeBase
    {
        internal override void AppendText(StringBuilder text)
        {
            base.AppendText(text);
            text.Append('\n');
        }
    }

    /// <summary>A run of text with one set of character settings.</summary>
    public class RunNode : NodeBase
    {
        public CharacterSettings Settings { get; set; }

        /// <summary>Replaces the run's text with the given text.</summary>
        public void SetText(string text)
        {
            ChildNodes.Clear();
            ChildNodes.Add(new TextNodeData { _text = text ?? string.Empty }.CreateNode());
        }

        internal string Text
        {
            get
            {
                StringBuilder text = new StringBuilder();
                AppendText(text);
                return text.ToString();
            }
        }
    }

    /// <summary>The leaf holding a run's characters, made from a <see cref="TextNodeData"/> (001).</summary>
    public class TextNode : NodeBase
    {
        private readonly TextNodeData _data;

        internal TextNode(TextNodeData data)
        {
            _data = data;
        }

        internal string Text => _data._text ?? string.Empty;

        internal override void AppendText(StringBuilder text)
        {
            text.Append(Text);
        }
    }

    /// <summary>The data a node is created from; the base of 001's TextNodeData.</summary>
    internal abstract class NodeData
    {
        internal abstract int PrefixOffsetCount { get; }

        internal abstract NodeBase CreateNode();
    }
}
