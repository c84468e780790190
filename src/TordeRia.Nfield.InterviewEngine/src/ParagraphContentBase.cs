/*
 * Abstract base that gives every paragraph content an id and a filter.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public abstract class ParagraphContentBase
    {
        public string ParagraphContentId { get; set; }
        public string Filter { get; set; }
    }
}
