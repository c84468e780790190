/*
 * Shared base for builders of typed paragraph content. It exposes the typed Build through the
 * untyped BuildParagraphContent and supplies an empty display order that CategoryListBuilder
 * overrides.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    internal abstract class ParagraphContentBaseBuilderBase<TContent> : IParagraphContentBuilder<TContent>, IDisplayOrderGenerator
        where TContent : ParagraphContentBase
    {
        public string Filter { get; set; }

        public abstract TContent Build();

        public ParagraphContentBase BuildParagraphContent()
        {
            return Build();
        }

        public virtual IEnumerable<int> GenerateDisplayOrder(IRandomizer randomizer)
        {
            // Content with nothing to reorder contributes no ids to the concatenated display
            // order.
            return Enumerable.Empty<int>();
        }
    }
}
