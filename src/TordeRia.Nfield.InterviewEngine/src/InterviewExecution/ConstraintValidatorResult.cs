/*
 * Lists the outcomes of a constraint check: none, valid, valid with no further checks, invalid or
 * reprocess.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal enum ConstraintValidatorResult
    {
        None,
        Valid,
        ValidStopChecking,
        Invalid,
        Reprocess
    }
}
