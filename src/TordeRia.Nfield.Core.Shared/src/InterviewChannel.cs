namespace TordeRia.Nfield
{
    public enum InterviewChannel
    {
        /// <summary>
        /// Value 1 is not defined.
        /// </summary>
        Unknown = 0,  // used for redirector
        Online = 2,
        Capi = 3
    }
}
