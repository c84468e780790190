/*
 * Reads a matrix, a repeat-style block with its own control type, transpose setting and
 * variable-or-question argument. It registers the matrix with the nearest ILanguageItemOwnerBlock
 * under the Id found in its IdBlock child. Inside a LanguageBlock the representation fields are
 * not read, only the inner blocks. After rearranging, in simulation and data-map modes the matrix
 * is replaced by a plain RepeatBlock at the end of its parent, and its children are moved into
 * that block.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.IO;
    using InterviewEngine.Extensions;
    using QuickCode.Extensions;
    using StructuredDocuments;

    [BlockDefinition(BlockType.Matrix)]
    internal class MatrixBlock : RepeatBlock, IMatrixBlock
    {
        public override BlockType BlockType
        {
            get
            {
                return BlockType.Matrix;
            }
        }

        public bool IsTranslation
        {
            get
            {
                // A matrix counts as a translation when any LanguageBlock is among its ancestors,
                // and this decides which stream layout ReadBlockContents expects.
                return this.FindTypedParent<LanguageBlock>() != null;
            }
        }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            if (!IsTranslation)
            {
                // Read at least the main representation block before reading the inner blocks
                reader.ReadByte();
                // Each ReadByte before a value skips one byte that is not stored. The order
                // (count, options, field, then the three arguments) must match the stream exactly,
                // because any shift misreads every later value.
                Count = reader.ReadInt32();

                reader.ReadByte();
                Options = (QuestionnaireItemOptions)reader.ReadInt64();

                reader.ReadByte();
                Field = new Field()
                {
                    Position = reader.ReadInt32(),
                    Length = reader.ReadInt32(),
                    Fraction = reader.ReadInt32(),
                    Options = (FieldOptions)reader.ReadInt32()
                };
                VariableOrQuestion = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
                ControlType = (IControlTypeArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
                Transpose = (ITransposeTypeArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
                // The matrix acts as its own Control.
                Control = this;
            }

            ReadInnerBlocks(reader, blockFactory, argumentFactory);
            RegisterWithHoldingBlock();
        }

        private void RegisterWithHoldingBlock()
        {
            var holdingBlock = this.FindTypedParent<ILanguageItemOwnerBlock>();
            if (holdingBlock == null)
            {
                return;
            }

            holdingBlock.AddMatrix(this);
        }

        public IArgument VariableOrQuestion { get; private set; }

        public IControlTypeArgument ControlType { get; private set; }

        public ITransposeTypeArgument Transpose { get; private set; }

        /// <summary>
        /// Scans direct children for the first IIdBlock and returns its Id. With none, id is null
        /// and the result is false, so AddMatrix skips registration.
        /// </summary>
        public bool TryGetId(out string id)
        {
            var child = FirstChild;
            while (child != null)
            {
                var idBlock = child.Element as IIdBlock;
                if (idBlock != null)
                {
                    id = idBlock.Id;
                    return true;
                }
                child = child.NextSibling;
            }

            id = null;
            return false;
        }

        public override void RearrangeBlocks(IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            // The base rearranging runs first, so the children are already arranged when they are
            // moved into the replacement.
            base.RearrangeBlocks(blockFactory, argumentFactory);

            if (Document is Questionnaire questionnaire)
            {
                // Replace matrix block in simulation mode 
                if (questionnaire.Mode == QuestionnaireMode.Simulation)
                {
                    // The children are gathered before ReplaceMatrixWithRepeat detaches the
                    // matrix.
                    var children = this.AllChildren();
                    var repeat = ReplaceMatrixWithRepeat();

                    var foundQuestions = false;
                    // Order blocks are always moved. Other children are moved only from the first
                    // Question or Filter block onward. For children [Text, Order, Question, Text],
                    // the repeat gets Order, Question and the trailing Text, and the leading Text
                    // stays behind.
                    foreach (var child in children)
                    {
                        if (child.Element.BlockType == BlockType.Order)
                        {
                            repeat.AppendChild(child);
                        }
                        else
                        {
                            if (!foundQuestions)
                            {
                                if (child.Element.BlockType == BlockType.Question ||
                                    child.Element.BlockType == BlockType.Filter)
                                {
                                    foundQuestions = true;
                                }
                            }

                            if (foundQuestions)
                            {
                                repeat.AppendChild(child);
                            }
                        }
                    }
                }
                else if (questionnaire.Mode == QuestionnaireMode.DataMap)
                {
                    // In data-map mode every child is moved, in its original order.
                    var children = this.AllChildren();
                    var repeat = ReplaceMatrixWithRepeat();

                    foreach (var child in children)
                    {
                        repeat.AppendChild(child);
                    }
                }
            }
        }

        private RepeatBlock ReplaceMatrixWithRepeat()
        {
            var parent = Parent;
            parent.RemoveChild(this);

            // The repeat takes the matrix's count, options, field, control, constraints and line
            // number, and gets a fresh execution id from the questionnaire.
            var repeat = new RepeatBlock(Count, Options, Field, Control, Constraints, LineNumber, ((IQuestionnaire) Document).GenerateNextExecutionId());
            // The replacement is appended, so it ends up at the end of the parent rather than at
            // the matrix's old position.
            parent.AppendChild(repeat);
            return repeat;
        }
    }
}
