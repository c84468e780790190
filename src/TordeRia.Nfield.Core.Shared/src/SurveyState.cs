/*
 * Survey states; value 2 is unused, so a cast from 2 names no member.
 */
namespace TordeRia.Nfield
{
    public enum SurveyState
    {
        UnderConstruction = 0,
        Started = 1,
        Closed = 3,
        Finished = 4
    }
}
