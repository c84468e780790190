/*
 * Reads a language switch from one argument. Language is null when that argument is not a text
 * argument.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.SwitchLanguage)]
    internal class SwitchLanguageBlock : BlockBase, ISwitchLanguageBlock
    {
        #region Overrides

        public override BlockType BlockType
        {
            get
            {
                return BlockType.SwitchLanguage;
            }
        }

        #endregion
        #region Properties

        public ITextArgument Language { get; private set; }

        #endregion
        #region Protected

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Language = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory) as ITextArgument;
        }

        #endregion
    }
}
