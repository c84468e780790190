/*
 * Keeps paragraph content builders in the order they are added and marks the newest one as
 * current. It then turns them into built contents or into a single combined display order.
 * Subclasses call BuildContents with the content type they expect.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    internal abstract class ParagraphContentBuilderBase : IDisplayOrderGenerator
    {
        private readonly IList<IParagraphContentBuilder> _contents = new List<IParagraphContentBuilder>();

        public bool HasContent
        {
            get { return _contents.Any(); }
        }

        public IParagraphContentBuilder CurrentContentBuilder { get; private set; }

        public void AddContentBuilder<TContent>(IParagraphContentBuilder<TContent> contentBuilder) where TContent : ParagraphContentBase
        {
            Ensure.ArgumentNotNull(contentBuilder, "contentBuilder");
            // Each add replaces the current builder. The current builder is never cleared here.
            CurrentContentBuilder = contentBuilder;
            _contents.Add(contentBuilder);
        }

        public IEnumerable<IParagraphContentBuilder> Contents
        {
            get { return _contents; }
        }

        protected IEnumerable<TTarget> BuildContents<TTarget>() where TTarget : ParagraphContentBase
        {
            // The as-cast gives null for any builder whose output is not a TTarget, so the list
            // still holds one entry per builder. ToList runs every build right away, not lazily.
            return _contents.Select(builder => builder.BuildParagraphContent() as TTarget).ToList();
        }

        public IEnumerable<int> GenerateDisplayOrder(IRandomizer randomizer)
        {
            // Each builder's order is joined in the order the builders were added. Cast throws
            // when the sequence is read if a stored builder does not implement
            // IDisplayOrderGenerator.
            return _contents.Cast<IDisplayOrderGenerator>().SelectMany(dog => dog.GenerateDisplayOrder(randomizer));
        }
    }
}
