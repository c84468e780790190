namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.IO;
    using TordeRia.Nfield.InterviewEngine.Extensions;

    /// <summary>
    /// Quota is a save block whose array index is replaced with -1, and it registers its variable
    /// with the enclosing new block.
    /// </summary>
    [BlockDefinition(BlockType.Quota)]
    internal class QuotaBlock : SaveBlock
    {
        public override BlockType BlockType => BlockType.Quota;

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            base.ReadBlockContents(reader, blockFactory, argumentFactory, variableFactory);

            // Only a single value is allowed for quota when an array is used
            if (VariableReference.ArrayIndex != null)
            {
                // -1 = Only keep last value
                var expression = new ExpressionArgument();
                // Any array index, whatever its expression, is replaced with the constant -1.
                expression.AddArgument(new IntegerArgument { Value = -1 });
                VariableReference.ArrayIndex = expression;
            }

            var newBlock = this.FindTypedParent<INewBlock>();

            // If quota is inside a question, add the variable to the question for the datamap use
            newBlock?.AddQuotaVariable(Question, VariableReference);
        }
    }
}
