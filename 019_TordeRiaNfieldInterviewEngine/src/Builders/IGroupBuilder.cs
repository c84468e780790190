/*
 * Builds a Group of paragraphs and constraints, marked as text-only or as holding input items,
 * with a randomizer.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IGroupBuilder : IParagraphBuilderContainer, IConstraintContainer
    {
        GroupContentType ContentType { get; }
        string DisplayHint { get; }
        Group Build(IRandomizer randomizer);
    }
}
