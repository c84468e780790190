using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// List of answer categories to a given question together with instructions on how to visually layout the categories and 
    /// paraphrase / illustrate the question
    /// </summary>
    public class Screen
    {
        /// <summary>
        /// Identifies the screen
        /// </summary>
        public string ScreenId { get; set; }

        /// <summary>
        /// Running order in which the screen was opened. InterviewData.HistoryOrder carries the
        /// same order back with the answers.
        /// </summary>
        public int HistoryOrder { get; set; }

        /// <summary>
        /// All the previous dialog segments
        /// </summary>
        public IEnumerable<Segment> PreviousSegments { get; set; }

        /// <summary>
        /// The currently active (requested) dialog segment
        /// </summary>
        public Segment ActiveSegment { get; set; }

        /// <summary>
        /// The buttons to show together with the screen
        /// </summary>
        public IEnumerable<Button> Buttons { get; set; }

        /// <summary>
        /// Language text direction data (left-to-right, right-to-left...)
        /// </summary>
        public string TextDirection { get; set; }

        /// <summary>
        /// Template to use for CAWI
        /// </summary>
        public string Template { get; set; }

        /// <summary>
        /// Theme to use for the screen
        /// </summary>
        public string Theme { get; set; }
    }
}
