/*
 * Reads a translation section: a language argument that may carry a direction and a culture code
 * after commas, then a second argument, then the translated inner blocks. Finally it adds itself
 * to the languages of the nearest INewBlock ancestor. Parsing fills Language, IsRightToLeft and
 * LanguageCode, and falls back to en-US when the code is not a known culture.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    using System.Globalization;
    using System.IO;
    using System.Linq;

    [BlockDefinition(BlockType.Language)]
    internal sealed class LanguageBlock : LanguageItemOwnerBlock, ILanguageBlock
    {
        public override BlockType BlockType
        {
            get
            {
                return BlockType.Language;
            }
        }

        private const string _defaultLanguageCode = "en-US";

        private const string _directionRtl = "rtl";
        private const string _directionLtr = "ltr";

        public ITextArgument Language { get; private set; }

        public bool IsRightToLeft { get; private set; }

        public string LanguageCode { get; set; }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            // When there is only one extra part, it is a direction if it reads ltr or rtl in any
            // case, and a culture code otherwise.
            void SetSingleArgument(string arg)
            {
                if (IsLanguageDirection(arg))
                {
                    SetLanguageDirection(arg);
                }
                else
                {
                    SetLanguageCode(arg);
                }
            }

            void SetLanguageDirection(string direction)
            {
                // Only rtl sets the flag; ltr or any other text clears it.
                IsRightToLeft = direction.Equals(_directionRtl, System.StringComparison.OrdinalIgnoreCase);
            }

            void SetLanguageCode(string languageCode)
            {
                try
                {
                    // Building a CultureInfo checks the name: an unknown name throws
                    // CultureNotFoundException, and en-US is used instead.
                    new CultureInfo(languageCode);
                    LanguageCode = languageCode;
                }
                catch (CultureNotFoundException)
                {
                    LanguageCode = _defaultLanguageCode;
                }
            }

            var langArgument = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory) as ITextArgument;
            if (langArgument.Text.Contains(","))
            {
                // Split the arguments
                var args = langArgument.Text.Split(new[] { ',' });
                // The text before the first comma is kept as the language, untrimmed. For "Dutch,
                // rtl, nl-NL" the later parts trim to [rtl, nl-NL], giving IsRightToLeft true and
                // LanguageCode nl-NL; for "French,fr-FR" the single part is taken as a code.
                Language = new TextArgument(args[0]);
                var culture = args.Skip(1).Select(a => a.Trim()).ToArray();
                if (culture.Length == 1)
                {
                    SetSingleArgument(culture[0]);
                }
                else
                {
                    // With two or more parts, the first is always read as a direction and the
                    // second as a code; any further parts are ignored.
                    SetLanguageDirection(culture[0]);
                    SetLanguageCode(culture[1]);
                }
            }
            else
            {
                Language = new TextArgument(langArgument.Text);
                // Without a comma, LanguageCode is left unchanged.
                IsRightToLeft = false;
            }

            var f = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);

            ReadInnerBlocks(reader, blockFactory, argumentFactory);
            RegisterWithHoldingBlock();
        }

        private static bool IsLanguageDirection(string arg)
        {
            return arg.Equals(_directionLtr, System.StringComparison.OrdinalIgnoreCase) ||
                   arg.Equals(_directionRtl, System.StringComparison.OrdinalIgnoreCase);
        }
        
        private void RegisterWithHoldingBlock()
        {
            var holdingBlock = this.FindTypedParent<INewBlock>();
            if (holdingBlock == null)
            {
                return;
            }

            holdingBlock.AddLanguage(this);
        }
    }
}
