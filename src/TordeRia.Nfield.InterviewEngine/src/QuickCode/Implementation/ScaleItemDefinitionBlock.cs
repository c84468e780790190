/*
 * Reads a scale item definition made of two integer arguments, the number of items and the item
 * spacing, and reports itself as a scale-definition input constraint. Inside a language block
 * nothing is read, so both properties stay null there.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.ScaleItem)]
    internal sealed class ScaleItemDefinitionBlock : BlockBase, IScaleItemDefinitionBlock
    {
        #region Properties

        public IIntegerArgument NumberOfItems { get; private set; }

        public IIntegerArgument ItemSpacing { get; private set; }

        public override BlockType BlockType
        {
            get
            {
                return BlockType.ScaleItem;
            }
        }

        #endregion
        #region Protected

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            if (this.FindTypedParent<ILanguageBlock>() == null)
            {
                // An as-cast is used, so an argument of another type leaves the property null
                // instead of throwing; NumberOfItems is read before ItemSpacing.
                NumberOfItems = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory) as IIntegerArgument;
                ItemSpacing = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory) as IIntegerArgument;
            }
        }

        #endregion

        #region IInputItemConstraint Members

        public InputItemConstraintType ConstraintType
        {
            get 
            { 
                return InputItemConstraintType.ScaleDefinition; 
            }
        }

        #endregion
    }
}
