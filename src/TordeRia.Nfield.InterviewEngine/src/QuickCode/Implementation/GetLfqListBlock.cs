/*
 * Block holding three variable references, ResultCount, Result and QuotaVariable, and reporting
 * IsExpensive as true.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.GetLfqList)]
    internal class GetLfqListBlock : BlockBase, IGetLfqListBlock
    {
        public override BlockType BlockType
        {
            get { return BlockType.GetLfqList; }
        }

        public override bool IsExpensive => true;

        public IVariableReferenceArgument ResultCount { get; set; }
        public IVariableReferenceArgument Result { get; set; }
        public IVariableReferenceArgument QuotaVariable { get; set; }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // The direct casts throw InvalidCastException if the stream holds anything other than
            // a variable reference at these positions.
            ResultCount = (IVariableReferenceArgument) argumentFactory.CreateArgumentFromReader(this, reader,
                blockFactory);
            // Each of the first two references is followed immediately by its array index in the
            // stream, while QuotaVariable has none. The order of these reads must therefore stay
            // as it is.
            ResultCount.LoadArrayIndex(this, reader, argumentFactory, blockFactory);
            Result = (IVariableReferenceArgument) argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
            Result.LoadArrayIndex(this, reader, argumentFactory, blockFactory);
            QuotaVariable = (IVariableReferenceArgument) argumentFactory.CreateArgumentFromReader(this, reader,
                blockFactory);
        }
    }
}
