/*
 * Declares a group builder that holds paragraphs and constraints. It has a content type and a
 * display hint, and is built into a Group.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IGroupBuilder : IParagraphBuilderContainer, IConstraintContainer
    {
        GroupContentType ContentType { get; }

        string DisplayHint { get; }

        Group Build();
    }
}
