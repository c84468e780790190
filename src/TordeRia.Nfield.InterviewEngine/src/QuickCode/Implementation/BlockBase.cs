/*
 * Common base for quick-code blocks as elements of a structured document. LoadFrom reads the
 * 32-bit line number at the start of the block body. It then hands the rest of the stream to
 * ReadBlockContents, which subclasses override to read their own arguments and children. The base
 * also supplies the block's name, execution id and whitespace flags.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    internal abstract class BlockBase : DocumentElementBase<IBlock>, IBlock
    {
        public abstract BlockType BlockType { get; }
        public sealed override IBlock Element => this;
        public int LineNumber { get; protected set; }

        public void LoadFrom(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            LineNumber = reader.ReadInt32();

            ReadBlockContents(reader, blockFactory, argumentFactory, variableFactory);
        }

        protected virtual void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
        }

        public long ExecutionId { get; set; }

        /// <summary>
        /// A block counts as whitespace only when it is whitespace itself and all its children are
        /// too. By default IsWhitespaceOnly is false, so this stays false unless a subclass
        /// overrides it.
        /// </summary>
        public bool IsWhiteSpace => IsWhitespaceOnly && AllChildrenAreWhitespaceOnly;
        protected virtual bool AllChildrenAreWhitespaceOnly => true;
        protected virtual bool IsWhitespaceOnly => false;
        
        public virtual bool IsExpensive => false;
        public IBlock FirstChildElement => FirstChild?.Element;
        public IBlock NextSiblingElement => NextSibling?.Element;

        public override string Name => BlockType.ToString();

        /// <summary>
        /// True only when the owning document is a Questionnaire in DataMap mode; any other
        /// document gives false.
        /// </summary>
        protected bool IsGeneratingDataMap =>
            Document is Questionnaire questionnaire && questionnaire.Mode == QuestionnaireMode.DataMap;
    }
}
