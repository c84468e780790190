/*
 * Reports through a single bool whether interview data passes its constraints.
 */
using TordeRia.Nfield.InterviewEngine.Builders;
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IInterviewDataConstraintValidator
    {
        bool IsValid();
    }
}
