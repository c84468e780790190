/*
 * Holds one rendered screen: its id and history position, previous and active segments, two button
 * lists, text direction, template, theme, error messages and styles. ContainsMatrix exists both
 * here and inside MatrixExtensions as separate properties, and this class does not keep them in
 * step.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using TordeRia.Nfield.InterviewEngine.QuickCode;
    using System.Collections.Generic;

    public class Screen
    {
        public string ScreenId { get; set; }
        public int HistoryOrder { get; set; }
        public IEnumerable<Segment> PreviousSegments { get; set; }
        public IEnumerable<Segment> ActiveSegments { get; set; }
        public IEnumerable<Button> Buttons { get; set; }
        public IEnumerable<Button> StandardButtons { get; set; }
        public string TextDirection { get; set; }
        public string Template { get; set; }
        public string Theme { get; set; }
        public IEnumerable<ErrorMessage> ErrorMessages { get; set; }
        public IEnumerable<Style> Styles { get; set; }
        public bool ContainsMatrix { get; set; }
        public MatrixExtensions MatrixExtensions { get; set; }
    }
}
