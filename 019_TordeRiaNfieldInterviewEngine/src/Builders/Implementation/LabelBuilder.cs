/*
 * LabelBuilder collects paragraph contents through its base class and builds a Label at a fixed
 * position. LabelBuilderFactory resolves one builder per call and sets its position before handing
 * it out.
 */
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    internal sealed class LabelBuilder<TContent> :
        ParagraphContentBuilderBase,
        ILabelBuilder<TContent>
        where TContent : ParagraphContentBase
    {
        public LabelPosition Position { get; internal set; }

        public Label<TContent> Build(IRandomizer randomizer)
        {
            return new Label<TContent>
            {
                Position = Position,
                Contents = BuildContents<TContent>(randomizer)
            };
        }
    }

    [Binding(typeof(ILabelBuilderFactory), Behavior = BindingBehavior.Transient)]
    internal class LabelBuilderFactory : ILabelBuilderFactory
    {
        private readonly IDependencyResolver _dependencyResolver;

        public LabelBuilderFactory(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            _dependencyResolver = dependencyResolver;
        }

        public ILabelBuilder<TContent> CreateLabelBuilder<TContent>(LabelPosition position) 
            where TContent : ParagraphContentBase
        {
            // Resolving through the container gives each label its own builder instance.
            var result = _dependencyResolver.Resolve<LabelBuilder<TContent>>();
            result.Position = position;
            return result;
        }
    }
}
