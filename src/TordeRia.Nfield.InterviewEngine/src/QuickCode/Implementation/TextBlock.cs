/*
 * Text container whose content is entirely its inner blocks. When a data map is being generated,
 * RearrangeBlocks removes its direct picture children before the base rearrangement runs. It
 * always reports itself as whitespace only.
 */
using System.IO;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Text)]
    internal class TextBlock : CompoundBlockBase
    {
        public override BlockType BlockType
        {
            get
            {
                return BlockType.Text;
            }
        }

        #region Protected

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            ReadInnerBlocks(reader, blockFactory, argumentFactory);
        }
        #endregion

        protected override bool IsWhitespaceOnly
        {
            get 
            { 
                return true;
            }
        }

        public override void RearrangeBlocks(IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            if (IsGeneratingDataMap)
            {
                var currentChild = FirstChild;
                while (currentChild != null)
                {
                    // The next sibling is captured first because RemoveChild may unlink the
                    // current child from the chain.
                    var nextChild = currentChild.NextSibling;

                    if(currentChild is IPictureBlock)
                    {
                        RemoveChild(currentChild);
                    }

                    currentChild = nextChild;
                }
            }

            base.RearrangeBlocks(blockFactory, argumentFactory);
        }
    }
}
