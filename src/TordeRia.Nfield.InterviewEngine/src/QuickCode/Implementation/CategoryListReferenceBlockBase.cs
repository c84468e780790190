/*
 * Reads a category list reference argument, followed by a filter argument when the block holds
 * one.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    internal abstract class CategoryListReferenceBlockBase : CompoundBlockBase, ICategoryListReferenceBlock
    {
        public IArgument ListReferenceArgument { get; private set; }
        public IArgument ListFilterArgument { get; private set; }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            ListReferenceArgument = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);

            // A filter is read only if bytes remain in the stream. When the block ends right after
            // the reference, ListFilterArgument stays null.
            if (!reader.IsAtEndOfStream())
            {
                ListFilterArgument = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
            }
        }
    }
}
