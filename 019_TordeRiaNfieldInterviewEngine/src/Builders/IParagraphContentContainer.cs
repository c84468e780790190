/*
 * Holds the content builders of one paragraph and exposes the current one; the generic add accepts
 * any typed builder whose content derives from ParagraphContentBase.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IParagraphContentContainer
    {
        bool HasContent { get; }
        IParagraphContentBuilder CurrentContentBuilder { get; }

        void AddContentBuilder<TContent>(IParagraphContentBuilder<TContent> contentBuilder)
            where TContent : ParagraphContentBase;

        IEnumerable<IParagraphContentBuilder> Contents { get; }
    }
}
