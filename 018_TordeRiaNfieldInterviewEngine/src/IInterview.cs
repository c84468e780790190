using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// The CATI interview engine
    /// </summary>
    public interface IInterview : IExtensibleObject<IInterview>
    {
        /// <summary>
        /// Prepares the interview engine for the start of the interview.  This should be called after creating the service, 
        /// but before any other interactions.
        /// </summary>
        /// <returns>An instance of <see cref="InterviewResult"/> with initialization information.</returns>
        InterviewResult StartInterview();

        /// <summary>
        /// Gets the sequential number of this interview for this service period. If the count is 1, this
        /// is the first interview for this respondent relative to the service period.  This can be used
        /// to ensure that interview behaves correctly e.g., only show an introduction on the first interview.
        /// </summary>
        int InterviewNumber { get; }

        /// <summary>
        /// Gets a unique id for the interview, which is created when the object is instantiated.
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Gets the key the respondent will use to return to the interview, if allowed by the survey.  If null, then 
        /// respondent does not have the option to return to interview later.
        /// </summary>
        string RespondentKey { get; }

        /// <summary>
        /// Gets or sets the language URL parameter.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "This is not a URL. URL stands for the indication of language parameter coming from the URL")]
        string UrlLanguage { get; set; }

        /// <summary>
        /// The survey this interview belongs to, as passed to IInterviewFactory when the interview
        /// was created.
        /// </summary>
        string SurveyId { get; }

        /// <summary>
        /// The domain of the survey, which matches ISurvey.DomainId.
        /// </summary>
        string DomainId { get; }

        /// <summary>
        /// Handles the start request with the provided interview data.
        /// </summary>
        /// <param name="interviewData">The interview data.</param>
        /// <returns>The result of the request.</returns>
        InterviewResult HandleStart(InterviewData interviewData);

        /// <summary>
        /// Handles the ok button with the provided interview data.
        /// </summary>
        /// <param name="interviewData">The interview data.</param>
        /// <returns>The result of the request.</returns>
        InterviewResult HandleOk(InterviewData interviewData);

        /// <summary>
        /// Handles the back button with the provided interview data.
        /// </summary>
        /// <param name="interviewData">The interview data.</param>
        /// <returns>The result of the request.</returns>
        InterviewResult HandleBack(InterviewData interviewData);

        /// <summary>
        /// Handles the clear button with the provided interview data.
        /// </summary>
        /// <param name="interviewData">The interview data.</param>
        /// <returns>The result of the request.</returns>
        InterviewResult HandleClear(InterviewData interviewData);

        /// <summary>
        /// Handles the pause button with the provided interview data.
        /// </summary>
        /// <param name="interviewData">The interview data.</param>
        /// <returns>The result of the request.</returns>
        InterviewResult HandlePause(InterviewData interviewData);

        /// <summary>
        /// Handles the stop button with the provided interview data.
        /// </summary>
        /// <param name="interviewData">The interview data.</param>
        /// <returns>The result of the request.</returns>
        InterviewResult HandleStop(InterviewData interviewData);

        /// <summary>
        /// Styles for one screen, looked up by the same ScreenId that Screen and InterviewData
        /// carry.
        /// </summary>
        IEnumerable<TordeRia.Nfield.InterviewEngine.QuickCode.Style> GetScreenStyles(string screenId);

        /// <summary>
        /// Gets time of the most recent activity on this interview.
        /// </summary>
        DateTime LastActivity { get; }

        /// <summary>
        /// Set the interview to end with a specified reason.
        /// </summary>
        /// <param name="reason">The reason.</param>
        /// <param name="errorText">The error text, if any.</param>
        /// <returns>True if interview can end with the reason, otherwise false.</returns>
        /// <remarks>
        /// <para>
        /// If returned value is false, client should stop interview and log the provided error.
        /// </para>
        /// <para>
        /// Successful interviews need to have the final screen viewed, or otherwise the <see cref="InterviewResult.Status"/> 
        /// will not indicate that the interview is ended.
        /// </para>
        /// </remarks>
        bool EndWithReason(InterviewEndReason reason, string errorText);

        /// <summary>
        /// Returns errors when an interview gets an exception from the Interview Engine. Returns null if no errors were recorded.
        /// </summary>
        IEnumerable<ErrorMessage> ErrorMessages { get; }

        /// <summary>
        /// Returns true if an interview is not ended.
        /// </summary>
        bool Active { get; }

        /// <summary>
        /// Returns true if this interview is a test interview.
        /// </summary>
        bool IsTest{ get; }

        /// <summary>
        /// Registers the extension.
        /// </summary>
        /// <param name="extension">The extension.</param>
        void RegisterExtension(object extension);

        /// <summary>
        /// Removes the extension.
        /// </summary>
        /// <param name="oldExtension">The old extension.</param>
        void RemoveExtension(object oldExtension);

        /// <summary>
        /// Gets the extension.
        /// </summary>
        /// <typeparam name="TExtension">The type of the extension.</typeparam>
        /// <returns>
        /// The extension of the specified type if found; otherwise <c>null</c> .
        /// </returns>
        TExtension GetExtension<TExtension>();

        /// <summary>
        /// Gets or sets the start id.
        /// </summary>
        /// <value>
        /// The start id.
        /// </value>
        string StartId { get; set; }

    }
}
