/*
 * A group of paragraphs inside a segment, with a display hint and constraints, linked back to that
 * segment.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class Group 
    {
        public string DisplayHint { get; set; }
        public IEnumerable<Constraint> Constraints { get; set; }
        public IEnumerable<Paragraph> Paragraphs { get; set; }
        public Segment Segment { get; set; }
    }
}
