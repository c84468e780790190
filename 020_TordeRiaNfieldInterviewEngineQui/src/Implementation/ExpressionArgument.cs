/*
 * Holds an expression as a flat sequence of arguments read from a length-prefixed section of the
 * stream. LoadFrom reads an Int32 byte count and opens a partial reader over that many bytes. It
 * then asks the argument factory for one argument after another until the partial reader is
 * exhausted, appending each in stream order.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.Collections.Generic;
    using TordeRia.Nfield.StructuredDocuments;

    [ArgumentDefinition(ArgumentType.Expression)]
    internal class ExpressionArgument : IExpressionArgument
    {
        /// <summary>
        /// Filled in stream order by LoadFrom through AddArgument; Expression returns this same
        /// list.
        /// </summary>
        private readonly IList<IArgument> _arguments;
        private readonly IArgumentFactory _argumentFactory;

        public ExpressionArgument(IArgumentFactory argumentFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _arguments = new List<IArgument>();
            _argumentFactory = argumentFactory;
        }

        public ArgumentType ArgumentType
        {
            get { return ArgumentType.Expression; }
        }

        public void LoadFrom(IDocumentElement<IBlock> loadingParent, IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            var length = reader.ReadInt32();

            // Sub-arguments read from the bounded partial reader, so a nested argument cannot
            // consume bytes past this expression. A length of 0 gives an empty Expression.
            var partialReader = reader.GetPartialReader(length);
            while (!partialReader.IsAtEndOfStream)
            {
                // loadingParent is passed through unchanged so nested arguments are created in the
                // context of the same block.
                var argument = _argumentFactory.CreateArgumentFromReader(loadingParent, partialReader);
                AddArgument(argument);
            }
        }

        public IEnumerable<IArgument> Expression
        {
            get { return _arguments; }
        }

        internal void AddArgument(IArgument argument)
        {
            _arguments.Add(argument);
        }
    }
}
