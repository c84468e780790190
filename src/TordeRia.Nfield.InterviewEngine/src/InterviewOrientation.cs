namespace TordeRia.Nfield.InterviewEngine
{
    public enum InterviewOrientation
    {
        // Do not change the values, they are consistent with task execution client.
        None = 0,
        Portrait = 1,
        Landscape = 2,
        /// <summary>
        /// New orientations go after Sensor with new numbers; reusing 0 to 3 would misread client
        /// values.
        /// </summary>
        Sensor = 3,
    }
}
