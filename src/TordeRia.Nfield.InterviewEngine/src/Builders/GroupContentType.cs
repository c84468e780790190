/*
 * Lists what a group holds: nothing, text alone, or input items.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal enum GroupContentType
    {
        None,
        TextOnly,
        InputItems
    }
}
