/*
 * Reads a control statement: the variable or question it applies to, then an optional control
 * type. It then hands itself to its parent when the parent implements IControlBlockHolder.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Control)]
    internal class ControlBlock : BlockBase, IControlBlock
    {
        public override BlockType BlockType
        {
            get { return BlockType.Control; }
        }

        public IArgument VariableOrQuestion { get; private set; }
        public IControlTypeArgument ControlType { get; private set; }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory,
            IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            this.VariableOrQuestion = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
            // For a variable reference the array index bytes follow right after it in the stream,
            // so they must be read before the control type.
            if (this.VariableOrQuestion.ArgumentType == ArgumentType.Variable)
            {
                ((IVariableReferenceArgument)(this.VariableOrQuestion)).LoadArrayIndex(this, reader, argumentFactory,
                    blockFactory);
            }

            // The control type is optional; a stream that ends after the target yields
            // ControlType.Default.
            if (!reader.IsAtEndOfStream())
            {
                this.ControlType = (IControlTypeArgument)argumentFactory.CreateArgumentFromReader(this, reader,
                    blockFactory);
            }
            else
            {
                this.ControlType = new ControlTypeArgument {ControlType = QuickCode.ControlType.Default};
            }
            // This is done last, so the parent receives a block that is fully loaded.
            var myParent = Parent as IControlBlockHolder;
            if (myParent != null)
            {
                myParent.Control = this;
            }
        }
    }
}
