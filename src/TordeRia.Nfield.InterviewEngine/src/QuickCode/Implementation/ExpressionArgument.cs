/*
 * Argument holding an expression as a list of sub-arguments. LoadFrom reads a 32-bit byte count
 * and opens a partial stream limited to that many bytes. It decodes arguments from that stream
 * until it runs out, so the outer stream advances past the whole expression.
 */
#region

using System.Collections.Generic;
using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [ArgumentDefinition(ArgumentType.Expression)]
    internal class ExpressionArgument : IExpressionArgument
    {
        private readonly List<IArgument> _arguments;

        public ExpressionArgument()
        {
            _arguments = new List<IArgument>();
        }

        public ArgumentType ArgumentType
        {
            get { return ArgumentType.Expression; }
        }

        public void LoadFrom(IDocumentElement<IBlock> loadingParent, Stream reader,
            IBlockFactory blockFactory,
            IArgumentFactory argumentFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            Ensure.ArgumentNotNull(blockFactory, "blockFactory");
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");

            int subReaderSize = reader.ReadInt32();

            using (Stream subReader = reader.GetPartialReader(subReaderSize))
            {
                while (!subReader.IsAtEndOfStream())
                {
                    IArgument arg = argumentFactory.CreateArgumentFromReader(loadingParent, subReader, blockFactory);
                    AddArgument(arg);
                }
                // Because of the reversal, Expression yields the arguments in the opposite of
                // stream order: reading A, B, C gives C, B, A.
                _arguments.Reverse();
            }
        }

        public IEnumerable<IArgument> Expression
        {
            get { return _arguments; }
        }

        /// <summary>
        /// This appends at the end of the list, so items added after LoadFrom are not reversed.
        /// </summary>
        internal void AddArgument(IArgument argument)
        {
            _arguments.Add(argument);
        }
    }
}
