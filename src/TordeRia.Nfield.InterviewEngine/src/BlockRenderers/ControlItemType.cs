namespace TordeRia.Nfield.InterviewEngine.BlockRenderers
{
    internal enum ControlItemType
    {
        /// <summary>
        /// Undefined is zero, so an unset result means neither include nor exclude.
        /// </summary>
        Undefined,
        Include,
        Exclude,
        /// <summary>Not excluded by the engine: the page filters the item itself.</summary>
        NoExclude = Undefined
    }
}
