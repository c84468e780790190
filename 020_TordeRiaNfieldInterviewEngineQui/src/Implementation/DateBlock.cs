/*
 * Block of type Date. Its only content is a target argument of any kind read from the stream.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Date)]  
    internal class DateBlock : BlockBase, IDateBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public DateBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory)
            : base(document)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        public override BlockType BlockType
        {
            get { return BlockType.Date; }
        }

        /// <summary>
        /// Unlike most block properties, the setter is public, so Target can be replaced after
        /// loading.
        /// </summary>
        public IArgument Target { get; set; }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            Target = _argumentFactory.CreateArgumentFromReader(this, reader);
        }
        
    }
}
