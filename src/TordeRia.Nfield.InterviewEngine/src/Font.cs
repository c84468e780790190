namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Font that can be used in a <see cref="Screen"/>
    /// </summary>
    public class Font
    {
        /// <summary>
        /// Parameterless constructor. The class has no members of its own.
        /// </summary>
        public Font()
        {

        }
    }
}
