/*
 * Describes one interview screen: its ids, text direction and history order, its previous and
 * active segments, its buttons and standard buttons, template, theme, error messages, styles and
 * matrix settings.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class Screen
    {
        public string ServiceInstanceId { get; set; }
        public string ScreenId { get; set; }
        public string TextDirection { get; set; }
        public int HistoryOrder { get; set; }
        public IEnumerable<Segment> PreviousSegments { get; set; }
        public IEnumerable<Segment> ActiveSegments { get; set; }
        public Segment ActiveSegment { get; set; }
        public IEnumerable<Button> Buttons { get; set; }
        public IEnumerable<Button> StandardButtons { get; set; }
        public string Template { get; set; }
        public string Theme { get; set; }
        public IEnumerable<ErrorMessage> ErrorMessages { get; set; }
        public IEnumerable<Style> Styles { get; set; }
        public bool ContainsMatrix { get; set; }
        public MatrixExtensions MatrixExtensions { get; set; }

        /// <summary>
        /// Refers to the result that carries this screen, while InterviewResult.Screen refers back
        /// the other way.
        /// </summary>
        public InterviewResult InterviewResult { get; set; }
    }
}
