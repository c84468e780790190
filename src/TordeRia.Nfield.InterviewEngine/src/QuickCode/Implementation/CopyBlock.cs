/*
 * Copy statement: CopyBlockBase reads Target and Source, and when bytes remain a form item
 * reference follows that narrows the target.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Copy)]
    internal class CopyBlock : CopyBlockBase, ICopyBlock
    {
        public override BlockType BlockType
        {
            get { return BlockType.Copy; }
        }

        /// <summary>
        /// Marks the block as a container even though it derives from BlockBase rather than
        /// CompoundBlockBase.
        /// </summary>
        public override bool IsContainer
        {
            get { return true; }
        }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory,
            IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            base.ReadBlockContents(reader, blockFactory, argumentFactory, variableFactory);
            // The extra reference wraps the existing target: the former Target becomes the
            // question part, the newly read argument becomes the form item part, and the wrapper
            // replaces Target. Source is left unchanged.
            if (!reader.IsAtEndOfStream())
            {
                var itemReference = (QuestionFormItemArgument)argumentFactory.CreateArgumentFor(ArgumentType.QuestionFormItem);
                itemReference.QuestionReference = Target;
                itemReference.FormItemReference = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
                Target = itemReference;
            }
        }
    }
}
