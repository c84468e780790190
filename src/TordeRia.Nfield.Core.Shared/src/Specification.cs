namespace TordeRia.Nfield
{
    /// <summary>
    /// Each member has an explicit number; keep the numbers fixed when adding members. None is
    /// default(Specification), so an unset field reads as None.
    /// </summary>
    public enum Specification
    {
        /// <summary>
        /// An initial specification value
        /// </summary>
        None = 0,

        /// <summary>
        /// Name of a generic state in state model
        /// </summary>
        Available = 1,

        /// <summary>
        /// Name of a generic state in state model
        /// </summary>
        Appointment = 2,

        /// <summary>
        /// Name of a generic state in state model
        /// </summary>
        Refuse = 3,

        /// <summary>
        /// Name of a generic state in state model
        /// </summary>
        Stop = 4,

        /// <summary>
        /// Name of a generic state in state model
        /// </summary>
        Switch = 5,

        /// <summary>
        /// Name of a generic state in state model
        /// </summary>
        Successful = 6,

        /// <summary>
        /// Name of a generic state in state model
        /// </summary>
        RefusalForSpecialInterviewer = 7
    }
}
