/*
 * Builds a Paragraph from a paragraph id, a display hint and the contents collected by the base
 * content builder. The base converts those contents to ParagraphContentBase items.
 */
using System;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(ParagraphBuilder))]
    internal class ParagraphBuilder : ParagraphContentBuilderBase, IParagraphBuilder
    {
        [StaticInitMethod]
        public static void Init(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");

            // Registers a delegate that resolves a ParagraphBuilder from the resolver on every
            // call; ParagraphBuilderFactory is constructed with it.
            dependencyResolver.AddInstanceBinding<Func<ParagraphBuilder>>(() => dependencyResolver.Resolve<ParagraphBuilder>());
        }

        public string DisplayHint { get; internal set; }

        public string ParagraphId { get; internal set; }

        #region IParagraphBuilder Members

        public Paragraph Build()
        {
            return new Paragraph
                       {
                           DisplayHint = DisplayHint,
                           ParagraphId = ParagraphId,
                           Contents = BuildContents<ParagraphContentBase>()
                       };
        }

        #endregion
    }
}
