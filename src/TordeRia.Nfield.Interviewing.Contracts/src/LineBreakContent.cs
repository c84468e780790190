/*
 * A line break within a basic paragraph's values, carrying no data.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class LineBreakContent : BasicParagraphContentValueBase
    {
    }
}
