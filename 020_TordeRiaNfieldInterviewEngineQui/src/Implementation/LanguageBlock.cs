/*
 * Reads a language block whose first argument names the language, optionally followed by a comma
 * and a direction flag. ReadBlockContents splits that text into the language and a right-to-left
 * setting. It then reads past an integer argument, reads the inner blocks, and adds itself to the
 * INewBlock found by FindTypedParent.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System;
    using TordeRia.Nfield.StructuredDocuments;

    [BlockDefinition(BlockType.Language)]
    internal sealed class LanguageBlock : LanguageItemOwnerBlock, ILanguageBlock
    {
        private readonly IArgumentFactory _argumentFactory;

        public LanguageBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
            : base(document, blockFactory)
        {
            Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");
            _argumentFactory = argumentFactory;
        }

        public override BlockType BlockType
        {
            get { return BlockType.Language; }
        }

        /// <summary>
        /// Language name or code
        /// </summary>
        public ITextArgument Language { get; private set; }

        public bool IsRightToLeft { get; private set; }

        protected override void ReadBlockContents(IStreamReader reader)
        {
            var languageArgument = _argumentFactory.CreateArgumentFromReader(this, reader) as ITextArgument;
            // For "ar, rtl", Language is "ar" and IsRightToLeft is true, because the match ignores
            // case and surrounding spaces. Only the first two comma parts are used, so "ar,RTL,x"
            // also gives true.
            if(languageArgument.Text.Contains(","))
            {
                var parts = languageArgument.Text.Split(new [] {','});
                Language = new TextArgument(parts[0].Trim());
                var right2Left = parts[1].Trim();
                IsRightToLeft = right2Left.Equals("RTL", StringComparison.OrdinalIgnoreCase);

            }
            else
            {
                // Without a comma, the text is kept untrimmed and the direction is left to right.
                Language = new TextArgument(languageArgument.Text);
                IsRightToLeft = false;
            }

            // The integer is read only to move the reader to the inner blocks; the cast throws if
            // it is not an integer argument.
            var unusedArgument = (IIntegerArgument)_argumentFactory.CreateArgumentFromReader(this, reader);

            ReadInnerBlocks(reader);

            RegisterWithHoldingBlock();
        }

        private void RegisterWithHoldingBlock()
        {
            var holdingBlock = FindTypedParent<INewBlock>();
            if (holdingBlock == null)
            {
                return;
            }

            // Registration happens after the inner blocks are read; with no INewBlock ancestor,
            // the language is not registered.
            holdingBlock.AddLanguage(this);
        }
    }

}
