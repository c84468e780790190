/*
 * Reads a table of text styles, one record after another until the stream ends. Each record holds
 * a 32-bit id, stored as an invariant-culture string, a 32-bit font size, one font-style byte, a
 * foreground and a background colour of four bytes each, and a Unicode font name.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.TextStyles)]
    internal sealed class StylesBlock : BlockBase, IStylesBlock
    {
        #region Overrides

        public override BlockType BlockType
        {
            get
            {
                return BlockType.TextStyles;
            }
        }

        #endregion

        #region Properties

        public IEnumerable<Style> Styles
        {
            get 
            {
                return _styles;
            }
        }

        #endregion
        #region Protected

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            while (!reader.IsAtEndOfStream())
            {
                // Object initializer assignments run top to bottom, so the property order here is
                // the byte order of a record.
                _styles.Add(new Style
                {
                    StyleId = reader.ReadInt32().ToString(CultureInfo.InvariantCulture),
                    FontSizeInPoints = reader.ReadInt32(),
                    FontStyle = (FontStyles)reader.ReadByte(),
                    ForegroundColor = ReadColor(reader),
                    BackgroundColor = ReadColor(reader),
                    FontName = reader.ReadUnicodeString()
                });
            }
        }

        /// <summary>
        /// Reads red, green, blue and a flag byte. A flag of 128 gives 0. Otherwise the colour is
        /// packed as 0xAARRGGBB with alpha 0xFF, so 0x12, 0x34, 0x56 gives 0xFF123456, which is
        /// negative as an int.
        /// </summary>
        private static int ReadColor(Stream reader)
        {
            int r = reader.ReadByte();
            int g = reader.ReadByte();
            int b = reader.ReadByte();

            bool isTransparent = (reader.ReadByte() == 128);

            if (isTransparent)
            {
                return 0;
            }

            return unchecked((int)0xFF000000) | r << 16 | g << 8 | b;
        }

        /// <summary>
        /// Styles returns this same list, so records added here are visible through it.
        /// </summary>
        internal readonly IList<Style> _styles = new List<Style>();
        #endregion
    }
}
