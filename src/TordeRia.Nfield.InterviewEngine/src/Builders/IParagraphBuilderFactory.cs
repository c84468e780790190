namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IParagraphBuilderFactory
    {
        /// <summary>
        /// The overload without a hint leaves the display hint unset.
        /// </summary>
        IParagraphBuilder CreateParagraphBuilder(string paragraphId);

        IParagraphBuilder CreateParagraphBuilder(string paragraphId, string displayHint);
    }
}
