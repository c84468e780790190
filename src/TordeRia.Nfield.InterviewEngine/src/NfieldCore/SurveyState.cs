/*
 * Lists survey states with values 0, 1, 3 and 4.
 */
namespace TordeRia.Nfield.InterviewEngine.NfieldCore
{
    public enum SurveyState
    {
        UnderConstruction,

        Started,

        Closed = 3,

        Finished = 4
    }
}
