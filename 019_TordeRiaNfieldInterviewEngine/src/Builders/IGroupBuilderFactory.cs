/*
 * Creates a group builder for a screen with a content type and a display hint.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IGroupBuilderFactory
    {
        IGroupBuilder CreateGroupBuilder(GroupContentType contentType, string displayHint, IScreenBuilder screenBuilder);
    }
}
