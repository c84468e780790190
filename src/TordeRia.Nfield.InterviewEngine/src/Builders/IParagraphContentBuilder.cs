/*
 * Declares paragraph content builders and the containers that hold them. A container adds
 * builders, exposes the current one and reports whether it has content.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    /// <summary>
    /// The non-generic form lets builders of different content types share one Contents sequence,
    /// each yielding ParagraphContentBase.
    /// </summary>
    internal interface IParagraphContentBuilder
    {
        ParagraphContentBase BuildParagraphContent();
    }

    /// <summary>
    /// TContent is covariant (out), so a builder of a derived content type can be used where a
    /// builder of a base content type is expected.
    /// </summary>
    internal interface IParagraphContentBuilder<out TContent> : IParagraphContentBuilder where TContent : ParagraphContentBase
    {
        string Filter { get; set; }

        TContent Build();
    }

    internal interface IParagraphContentContainer
    {
        bool HasContent { get; }

        IParagraphContentBuilder CurrentContentBuilder { get; }

        void AddContentBuilder<TContent>(IParagraphContentBuilder<TContent> contentBuilder) where TContent : ParagraphContentBase;

        IEnumerable<IParagraphContentBuilder> Contents { get; }
    }
}
