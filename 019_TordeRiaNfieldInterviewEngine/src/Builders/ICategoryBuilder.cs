/*
 * Builds one answer category, holding its paragraphs and constraints, and produces the Category
 * with a randomizer.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ICategoryBuilder : IParagraphBuilderContainer, IConstraintContainer
    {
        string CategoryId { get; }
        bool IsChecked { get; }
        bool IsExcludedFromRandomization { get; }
        Category Build(IRandomizer randomizer);
    }
}
