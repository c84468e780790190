/*
 * Holds one group's display hint, its constraints and its paragraphs.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using System.Collections.Generic;

    public class Group
    {
        public string DisplayHint { get; set; }
        public IEnumerable<Constraint> Constraints { get; set; }
        public IEnumerable<Paragraph> Paragraphs { get; set; }
    }
}
