/*
 * Reads one response option from the stream and then links it to the canonical copy of the same
 * option. Reading takes the code text, a display-text compound block, the answer code, the column
 * offset and the option flags, in that order, then any inner blocks. RearrangeBlocks then detaches
 * a properties child, picks up an id child and trims a trailing line break. It also resolves
 * BaseResponseBlock through the questionnaire-wide BaseResponseBlocks map, keyed by the enclosing
 * question or list and then by ResponseCode. Copies inside a language block reuse the entry
 * registered for the same code outside it, so their Id comes from that entry.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Response)]
    internal class ResponseBlock : CompoundBlockBase, IResponseBlock
    {
        /// <summary>
        /// Backing value for Id; it is returned only when this block is its own base response
        /// block.
        /// </summary>
        private string _id;

        #region Properties

        /// <summary>
        /// Parsed from ResponseCodeText with the invariant culture, so the text "12" gives 12 and
        /// non-numeric text makes int.Parse throw a FormatException.
        /// </summary>
        public int ResponseCode { get; private set; }

        /// <summary>
        /// Until RearrangeBlocks has set BaseResponseBlock it is null, which is not this block, so
        /// Id returns null. After that, a base block returns its own _id and a language copy
        /// returns its base's Id.
        /// </summary>
        public string Id
        {
            get
            {
                if (BaseResponseBlock == this)
                {
                    return this._id;
                }

                return this.BaseResponseBlock?.Id;
            }

            private set => this._id = value;
        }

        public string ResponseCodeText { get; private set; }

        public ICompoundBlock DisplayText { get; private set; }

        public string AnswerCode { get; private set; }

        public string ColumnOffset { get; private set; }

        /// <summary>
        /// Has a public setter because flags are OR-ed in after reading: HasProperties here and
        /// SaveAnswer by SaveBlock.
        /// </summary>
        public QuestionnaireItemOptions Options { get; set; }

        public IPropertiesBlock Properties { get; private set; }

        public override BlockType BlockType
        {
            get
            { 
                return BlockType.Response;
            }
        }

        #endregion
        #region Public

        /// <summary>
        /// Either this block or the block registered earlier for the same parent and response code;
        /// assigned in RearrangeBlocks.
        /// </summary>
        public IResponseBlock BaseResponseBlock { get; private set; }

        #endregion
        #region Protected

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // The reads must stay in stream order. ResponseCode is parsed only after the display
            // text and answer code are read, so a parse failure happens with those bytes already
            // consumed.
            this.ResponseCodeText = reader.ReadUnicodeString();
            this.DisplayText = (ICompoundBlock)blockFactory.CreateBlockFromReader(this.Document, this, reader);
            this.AnswerCode = reader.ReadUnicodeString();
            this.ResponseCode = int.Parse(this.ResponseCodeText, CultureInfo.InvariantCulture);
            this.ColumnOffset = reader.ReadUnicodeString();
            this.Options = (QuestionnaireItemOptions)reader.ReadInt64();

            // Inner blocks follow the fixed fields in the stream and become this block's children.
            ReadInnerBlocks(reader, blockFactory, argumentFactory);
        }

        public override void RearrangeBlocks(IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            // Order matters: ProcessChildBlocks sets Id and removes the properties block before
            // the trailing-line-break search and the base lookup. The base RearrangeBlocks then
            // runs on the already adjusted children.
            ProcessChildBlocks();
            RemoveTrailingLineBreak();
            BaseResponseBlock = FindBaseResponseBlock();

            base.RearrangeBlocks(blockFactory, argumentFactory);
        }

        #endregion
        #region Private

        private void ProcessChildBlocks()
        {
            IDocumentElement<IBlock> currentChild = FirstChild;

            while (currentChild != null)
            {
                // The next sibling is captured first because RemoveChild may unlink the current
                // child from the chain.
                var nextChild = currentChild.NextSibling;

                if (currentChild is IPropertiesBlock propertiesBlock)
                {
                    // If several properties children exist, the last one seen wins and all of them
                    // are removed.
                    Properties = propertiesBlock;
                    RemoveChild(currentChild);

                    if (IsGeneratingDataMap)
                    {
                        Options |= QuestionnaireItemOptions.HasProperties;
                    }
                }
                else if (currentChild is IIdBlock idBlock)
                {
                    // Id blocks stay in the child list; with several, the last one's Id is kept.
                    Id = idBlock.Id;
                }

                currentChild = nextChild;
            }
        }

        private void RemoveTrailingLineBreak()
        {
            if (LastChild == null)
            {
                return;
            }

            IDocumentElement<IBlock> textBlockCandidate = LastChild;
            TextBlock textBlock;

            // Walks backwards from the last child to the nearest TextBlock, returning early when
            // there is none. Only that TextBlock's last child is trimmed, and only when it is a
            // simple text block.
            do
            {
                textBlock = textBlockCandidate as TextBlock;
                textBlockCandidate = textBlockCandidate.PreviousSibling;
            } while (textBlock == null && textBlockCandidate != null);

            if (textBlock == null)
            {
                return;
            }

            if (textBlock.LastChild is ISimpleTextBlock simpleTextBlock)
            {
                simpleTextBlock.RemoveTrailingLineBreak();
            }
        }

        private IResponseBlock FindBaseResponseBlock()
        {
            // The map is shared through the questionnaire document, so registrations made by
            // earlier response blocks are visible here.
            IDictionary<IBlock, IDictionary<int, IResponseBlock>> baseResponseBlocks = ((IQuestionnaire)Document).BaseResponseBlocks;

            // If outside of language block, parse regularly
            if (this.FindTypedParent<ILanguageBlock>() == null)
            {
                // A question parent is preferred over a list parent.
                IBlock parsedParent = this.FindTypedParent<IQuestionBlock>() ?? (IBlock)this.FindTypedParent<IListBlock>();

                if (!baseResponseBlocks.ContainsKey(parsedParent))
                {
                    baseResponseBlocks[parsedParent] = new Dictionary<int, IResponseBlock>();
                }

                // A later response with the same parent and code replaces the earlier entry. For
                // example, response code 3 under question Q1 is stored at [Q1][3].
                baseResponseBlocks[parsedParent][ResponseCode] = this;
                return this;
            }

            // If inside of language block, find the response block as parsed the first time
            IBlock parent = FindParent();

            // If the question or list cannot be resolved, or nothing was registered for this code,
            // the block falls back to being its own base.
            if (parent == null || !baseResponseBlocks.TryGetValue(parent, out IDictionary<int, IResponseBlock> responseBlocks) ||
                !responseBlocks.TryGetValue(ResponseCode, out IResponseBlock baseResponseBlock))
            {
                return this;
            }

            return baseResponseBlock;
        }

        /// <summary>
        /// Maps this block's question or list to the language-independent one found through the
        /// enclosing new block (language: null). That result is the key the non-language copy
        /// registered under.
        /// </summary>
        private IBlock FindParent()
        {
            if (this.FindTypedParent<IQuestionBlock>() is var question1 && question1 != null)
            {
                return question1.FindTypedParent<INewBlock>().FindQuestion(question1.QuestionNumber, language: null);
            }

            if (this.FindTypedParent<IListBlock>() is var list && list != null)
            {
                return list.FindTypedParent<INewBlock>().FindCategoryList(list.ListId, language: null);
            }

            return null;
        }

        #endregion
    }
}
