/*
 * Text container block created at run time that protobuf can serialize. Before serialization it
 * copies its linked children into a list. After deserialization it rebuilds them from that list
 * and re-attaches the questionnaire document. The deserialize step reads the questionnaire from
 * ProtobufDeserializationStatic.Survey, so that static must be set before any instance is
 * deserialized.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;
using System.Collections.Generic;
using ProtoBuf;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.Expression;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class DynamicTextBlock : DynamicBlockBase, ICompoundBlock
    {
        [ProtoMember(1)]
        private IList<DynamicBlockBase> _serializedChildren;
        [ProtoMember(2)]
        private Queue<string> _rootPath;

        public override bool IsContainer
        {
            get { return true; }
        }

        /// <summary>
        /// Walks FirstChild then each NextSibling in order, so the list keeps the original child
        /// order; _rootPath is taken from the document's TreePath at the same time.
        /// </summary>
        [ProtoBeforeSerialization]
        private void BackupChildren()
        {
            _rootPath = this.Document.TreePath;

            _serializedChildren = new List<DynamicBlockBase>();

            var block = FirstChild;
            while (block != null)
            {
                _serializedChildren.Add((DynamicBlockBase)block);
                block = block.NextSibling;
            }
        }

        [ProtoAfterDeserialization]
        private void PopulateChildren()
        {
            // The document link is taken from static deserialization state rather than from the
            // stream, and the stored path is dropped.
            this.Document = ProtobufDeserializationStatic.Survey.Questionnaire;
            _rootPath = null;

            // A block serialized with no children arrives with a null list, so there is nothing to
            // re-append.
            if (_serializedChildren == null)
                return;

            foreach (var child in _serializedChildren)
            {
                AppendChild(child);
            }
            // Clearing the list after re-appending leaves the child chain as the only copy of the
            // children.
            _serializedChildren = null;
        }

        public override BlockType BlockType
        {
            get { return BlockType.Text; }
        }

        public void RearrangeBlocks(IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
        }

        public override string ToString()
        {
            return new BlockEvaluatorResult(this).ToString();
        }

        protected override bool IsWhitespaceOnly
        {
            get { return true; }
        }

        protected override bool AllChildrenAreWhitespaceOnly
        {
            get
            {
                return IsOnlyWhiteSpace(this);
            }
        }

        /// <summary>
        /// Null counts as whitespace. A simple-text block that is not whitespace makes the result
        /// false at once. Otherwise the check recurses into FirstChild and NextSibling, so whole
        /// subtrees and following siblings are covered. Example: children "  " then "x" make the
        /// second call return false, and so does the whole check.
        /// </summary>
        private bool IsOnlyWhiteSpace(IDocumentElement<IBlock> block)
        {
            if (block == null)
            {
                return true;
            }
            else
            {
                var textBlock = block as ISimpleTextBlock;

                if (textBlock != null)
                {
                    if (!textBlock.IsWhiteSpace)
                                        return false;
                }

                return IsOnlyWhiteSpace(block.FirstChild) && IsOnlyWhiteSpace(block.NextSibling);
            }
        }
    }
}
