/*
 * Member-less base type for the values held inside a basic paragraph.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public abstract class BasicParagraphContentValueBase
    {
    }
}
