namespace TordeRia.Nfield.InterviewEngine
{
    public enum InterviewStatusCode
    {
        //Do not change the values, they are consistent with task execution client.
        None = 0,
        /// <summary>
        /// The values equal the HTTP codes 100, 200 and 500 of the same meaning.
        /// </summary>
        Continue = 100,
        Completed = 200,
        Error = 500,
        /// <summary>A screen was rendered; the interview continues.</summary>
        Render = Continue
    }
}
