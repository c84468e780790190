/*
 * Collects the pieces of one basic paragraph (text, line breaks and pictures) in the order they
 * are added, and builds them into a BasicParagraphContent carrying the current style id.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    internal class BasicParagraphContentBuilder : ParagraphContentBaseBuilderBase<BasicParagraphContent>, IBasicParagraphContentBuilder
    {
        readonly IList<BasicParagraphContentValueBase> _values = new List<BasicParagraphContentValueBase>();

        public string StyleId { get; internal set; }

        public bool HasContent
        {
            get { return _values.Count > 0; }
        }

        /// <summary>
        /// True only when something has been added and the most recent piece is a line break.
        /// </summary>
        public bool LastContentIsLineBreak
        {
            get { return HasContent && _values[_values.Count - 1] is LineBreakContent; }
        }

        public void AddText(string text)
        {
            _values.Add(new TextContent { Value = text });
        }

        public void AddLineBreak()
        {
            _values.Add(new LineBreakContent());
        }

        public void AddPicture(string relativeFileName)
        {
            _values.Add(new PictureContent { RelativeFileName = relativeFileName });
        }

        /// <summary>
        /// The randomizer plays no part here; the built content receives the builder's own list,
        /// not a copy.
        /// </summary>
        public override BasicParagraphContent Build(IRandomizer randomizer)
        {
            Unused.Parameter(randomizer);

            return new BasicParagraphContent
            {
                StyleId = StyleId,
                Value = _values
            };
        }
    }
}
