namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal enum ControlItemType
    {
        /// <summary>
        /// Undefined is zero, so an unset result means neither include nor exclude.
        /// </summary>
        Undefined,
        Include,
        Exclude
    }
}
