/*
 * ParagraphBuilder keeps a paragraph's id and display hint, collects content builders through its
 * base class and builds a Paragraph from them. ParagraphBuilderFactory resolves one builder per
 * call and sets the id and hint; the one-argument overload passes a null hint.
 */
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    internal class ParagraphBuilder :
        ParagraphContentBuilderBase,
        IParagraphBuilder
    {
        public string DisplayHint { get; internal set; }
        public string ParagraphId { get; internal set; }

        public Paragraph Build(IRandomizer randomizer)
        {
            return new Paragraph
                       {
                           DisplayHint = DisplayHint,
                           ParagraphId = ParagraphId,
                           Contents = BuildContents<ParagraphContentBase>(randomizer)
                       };
        }
    }

    [Binding(typeof(IParagraphBuilderFactory), Behavior = BindingBehavior.Transient)]
    internal class ParagraphBuilderFactory : IParagraphBuilderFactory
    {
        private readonly IDependencyResolver _dependencyResolver;

        public ParagraphBuilderFactory(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            _dependencyResolver = dependencyResolver;
        }

        public IParagraphBuilder CreateParagraphBuilder(string paragraphId)
        {
            return CreateParagraphBuilder(paragraphId, null);
        }

        public IParagraphBuilder CreateParagraphBuilder(string paragraphId, string displayHint)
        {
            // Resolving through the container returns a separate builder for each paragraph.
            var result = _dependencyResolver.Resolve<ParagraphBuilder>();
            result.ParagraphId = paragraphId;
            result.DisplayHint = displayHint;
            return result;
        }
    }
}
