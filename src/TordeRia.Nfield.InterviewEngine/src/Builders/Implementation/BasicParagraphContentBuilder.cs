/*
 * Collects an ordered list of paragraph pieces (text, line breaks, pictures and links) and turns
 * them into a BasicParagraphContent tagged with a style id. Callers append pieces through the Add
 * methods in reading order. They can ask whether anything was added, or whether the last piece is
 * a line break, before calling Build.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(BasicParagraphContentBuilder))]
    internal class BasicParagraphContentBuilder :
        ParagraphContentBaseBuilderBase<BasicParagraphContent>,
        IBasicParagraphContentBuilder
    {
        /// <summary>
        /// Order of insertion is the order the pieces appear in the built paragraph.
        /// </summary>
        private readonly IList<BasicParagraphContentValueBase> _values = new List<BasicParagraphContentValueBase>();

        public string StyleId { get; internal set; }

        public bool HasContent
        {
            get { return _values.Any(); }
        }

        public bool LastContentIsLineBreak
        {
            // HasContent is checked first so an empty list is never indexed at Count - 1, which
            // would be -1.
            get { return HasContent && _values[_values.Count - 1] is LineBreakContent; }
        }

        public void AddText(string text)
        {
            _values.Add(new TextContent
            {
                Value = text
            });
        }

        public void AddLineBreak()
        {
            _values.Add(new LineBreakContent());
        }

        public void AddPicture(string relativeFileName)
        {
            _values.Add(new PictureContent
            {
                RelativeFileName = relativeFileName
            });
        }

        public void AddLink(string relativeFileName)
        {
            _values.Add(new LinkContent
            {
                RelativeFileName = relativeFileName
            });
        }

        public override BasicParagraphContent Build()
        {
            return new BasicParagraphContent
            {
                StyleId = StyleId,
                Value = _values
            };
        }
    }
}
