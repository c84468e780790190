/*
 * Extends SurveyIdParameters with an interviewer id and a start type, both readable only after
 * Initialize.
 */
using TordeRia;
using Nfield.Capi.Client.Core.CommandParameters;

namespace Nfield.Capi.Client.Core.CmdletParameters;

internal sealed class NavigateToInterviewParameters : SurveyIdParameters
{
    #region Constructors

    #endregion

    #region Fields

    private string _interviewerId;
    private StartInterviewType _startInterviewType;
    #endregion

    #region Properties

    /// <summary>
    /// Rejects null or empty ids, so Initialize fails when the input carries an empty value for
    /// this key.
    /// </summary>
    public string InterviewerId
    {
        get
        {
            EnsureInitialized();
            return _interviewerId;
        }
        set
        {
            Ensure.ArgumentNotNullOrEmptyString(value, "InterviewId");
            _interviewerId = value;
        }
    }

    /// <summary>
    /// An enum with no check; if the input has no matching key, it keeps the enum's default value.
    /// </summary>
    public StartInterviewType StartInterviewType
    {
        get
        {
            EnsureInitialized();
            return _startInterviewType;
        }
        set
        {
            _startInterviewType = value;
        }
    }

    /// <summary>
    /// Returns a string indicating current state of the instance
    /// </summary>
    /// <returns>Returns a string indicating current state of the instance.</returns>
    public override string ToString()
    {
        return base.ToString() + ", Start interview type: {0}".FormatInvariant(this.StartInterviewType);
    }
    #endregion

    #region Methods
    #endregion
}
