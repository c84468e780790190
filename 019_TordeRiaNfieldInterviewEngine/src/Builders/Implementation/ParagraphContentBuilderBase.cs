/*
 * Base for builders that hold an ordered list of paragraph content builders. The most recently
 * added builder is exposed as CurrentContentBuilder, and BuildContents produces the built contents
 * in insertion order.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    internal abstract class ParagraphContentBuilderBase
    {
        private readonly IList<IParagraphContentBuilder> _contents = new List<IParagraphContentBuilder>();

        public bool HasContent
        {
            get { return _contents.Count > 0; }
        }

        public IParagraphContentBuilder CurrentContentBuilder { get; private set; }

        /// <summary>
        /// A null builder is rejected. The last builder added becomes current, and earlier ones
        /// stay in the list.
        /// </summary>
        public void AddContentBuilder<TContent>(IParagraphContentBuilder<TContent> contentBuilder) where TContent : ParagraphContentBase
        {
            Ensure.ArgumentNotNull(contentBuilder, "contentBuilder");
            CurrentContentBuilder = contentBuilder;
            _contents.Add(contentBuilder);
        }

        public IEnumerable<IParagraphContentBuilder> Contents
        {
            get { return _contents; }
        }

        /// <summary>
        /// This is an iterator: nothing is built until enumeration. A content whose built type is
        /// not TTarget yields null instead of failing.
        /// </summary>
        protected IEnumerable<TTarget> BuildContents<TTarget>(IRandomizer randomizer) 
            where TTarget : ParagraphContentBase
        {
            foreach(var content in _contents)
                yield return content.BuildParagraphContent(randomizer) as TTarget;
        }
    }
}
