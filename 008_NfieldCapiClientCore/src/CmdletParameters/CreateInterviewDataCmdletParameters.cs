/*
 * Carries an interview result plus three flags that choose which parts of its data to include, all
 * set by name through the base class's Initialize. The result setter rejects null, while the flags
 * accept any value and stay false when the input has no matching key. Every getter, and therefore
 * ToString, throws until Initialize has completed.
 */
using TordeRia;
using TordeRia.Nfield.Models;

namespace Nfield.Capi.Client.Core.CmdletParameters;

internal class CreateInterviewDataCmdletParameters : CmdletParametersBase
{
    #region Constructors

    #endregion

    #region Fields

    private InterviewResult _interviewResult;
    private bool _includeAllData;
    private bool _includeParaData;
    private bool _includeClosedAnswerData;

    #endregion

    #region Properties

    /// <summary>
    /// ToString dereferences this result, so it must be supplied before ToString is called; if the
    /// input has no InterviewResult key, the field stays null.
    /// </summary>
    public InterviewResult InterviewResult
    {
        get
        {
            EnsureInitialized();
            return _interviewResult;
        }
        set
        {
            Ensure.ArgumentNotNull(value, "InterviewResult");
            _interviewResult = value;
        }
    }

    /// <summary>
    /// A plain flag with no check; it is false unless the input supplies true under this exact
    /// name.
    /// </summary>
    public bool IncludeAllData
    {
        get
        {
            EnsureInitialized();
            return _includeAllData;
        }
        set
        {
            // Nothing to check here
            _includeAllData = value;
        }
    }

    public bool IncludeParaData
    {
        get
        {
            EnsureInitialized();
            return _includeParaData;
        }
        set
        {
            // Nothing to check here
            _includeParaData = value;
        }
    }

        public bool IncludeClosedAnswerData
        {
            get
            {
                EnsureInitialized();
                return _includeClosedAnswerData;
            }
            set
            {
                // Nothing to check here
                _includeClosedAnswerData = value;
            }
        }

        #endregion

        #region Methods

    /// <summary>
    /// Return a string indicating current state of the of the instance of CreateInterviewDataCmdletParameters.
    /// </summary>
    /// <returns>A string indicating current state of the of the instance of CreateInterviewDataCmdletParameters.</returns>
    public override string ToString()
    {
        // Formats the three flags first and then the interview, survey and domain ids taken from
        // the stored result.
        return "Include all data: {0}, include paradata: {1}, include closed answer data: {2},interview id: {3}, survey id: {4}, domain id: {5}".FormatInvariant(
            this.IncludeAllData, this.IncludeParaData, this.IncludeClosedAnswerData, this.InterviewResult.InterviewId, this.InterviewResult.SurveyId, this.InterviewResult.DomainId);
    }

    #endregion
}
