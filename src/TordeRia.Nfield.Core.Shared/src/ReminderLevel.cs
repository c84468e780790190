/*
 * Which respondents a reminder covers: those who have not started, those who have not completed,
 * or all of them.
 */
namespace TordeRia.Nfield
{
    public enum ReminderLevel
    {
        NotStarted = 0,
        NotCompleted = 1,
        All = 2
    }
}
