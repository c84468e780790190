namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// A piece of interview state that the state provider creates once per interview and saves
    /// with it.
    /// </summary>
    internal interface IState
    {
    }
}
