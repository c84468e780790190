namespace TordeRia.Nfield.InterviewEngine
{
    public enum InterviewRestoreStrategy
    {
        // Do not change the values, they are used also in Online.

        Unknown = 0,
        /// <summary>
        /// Unknown being zero means a default value picks no restore source.
        /// </summary>
        FromState = 1,
        FromResumeData = 2
    }
}
