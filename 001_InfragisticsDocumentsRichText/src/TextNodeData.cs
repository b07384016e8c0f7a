/*
 * Holds a text string, counts its length as prefix offsets, and builds a TextNode from itself.
 */
using System.IO.Packaging;


namespace Infragistics.Documents.RichText
{
    internal class TextNodeData : NodeData
    {
		

        internal string _text;

        /// <summary>
        /// Null text counts as zero offsets.
        /// </summary>
        internal override int PrefixOffsetCount { get { return _text == null ? 0 : _text.Length; } }

		

		

        internal override NodeBase CreateNode() 
		{
			return new TextNode(this);
		}
    }
}
