/*
 * Gives blocks built in memory at runtime the IBlock members that loaded blocks get from the
 * questionnaire. Line number and execution id are fixed at -1, and loading from a stream throws.
 * Child and sibling navigation unwraps document elements to their blocks and returns null at the
 * ends. Whitespace detection is split into two overridable checks that subclasses tune.
 */
using System;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Base class for blocks that are created at runtime instead of loaded from a questionnaire
    /// </summary>
    internal abstract class DynamicBlockBase : DocumentElementBase<IBlock>, IBlock
    {
        protected DynamicBlockBase(IDocument<IBlock> document)
            : base(document)
        {
        }

        public abstract BlockType BlockType { get; }

        public override IBlock Element
        {
            get { return this; }
        }

        public override string Name
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// Runtime blocks have no source line or execution id, so both report -1.
        /// </summary>
        public int LineNumber
        {
            get { return -1; }
        }

        public void LoadFrom(IStreamReader reader)
        {
            throw new InvalidOperationException("Cannot load a Dynamic block from a stream");
        }

        public long ExecutionId
        {
            get { return -1L; }
        }

        /// <summary>
        /// Both checks must hold. With the defaults (false and true) a dynamic block is never
        /// whitespace unless a subclass overrides IsWhitespaceOnly.
        /// </summary>
        public bool IsWhiteSpace
        {
            get { return IsWhitespaceOnly && AllChildrenAreWhitespaceOnly; }
        }

        public IBlock FirstChildElement
        {
            get
            {
                IDocumentElement<IBlock> firstChild = FirstChild;
                if (firstChild != null)
                {
                    return firstChild.Element;
                }
                return null;
            }
        }

        public IBlock NextSiblingElement
        {
            get
            {
                IDocumentElement<IBlock> nextSibling = NextSibling;
                if (nextSibling != null)
                {
                    return nextSibling.Element;
                }
                return null;
            }
        }

        protected virtual bool AllChildrenAreWhitespaceOnly
        {
            get { return true; }
        }

        protected virtual bool IsWhitespaceOnly
        {
            get { return false; }
        }

        /// <summary>
        /// An IField whose position, length and fraction are all zero and whose options are None.
        /// </summary>
        public class ZeroField : IField
        {
            public int Position
            {
                get { return 0; }
            }

            public int Length
            {
                get { return 0; }
            }

            public int Fraction
            {
                get { return 0; }
            }

            public FieldOptions Options
            {
                get { return FieldOptions.None; }
            }
        }
    }
}
