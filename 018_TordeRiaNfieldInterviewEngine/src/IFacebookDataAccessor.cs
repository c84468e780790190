namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Interface for retrieving Facebook data from a specified respondent's Facebook account w/ permission sharing.
    /// </summary>
    public interface IFacebookDataAccessor
    {
        /// <summary>
        /// Gets Facebook data for a specified Nfield's respondent key.
        /// </summary>
        /// <param name="surveyId">The survey id.</param>
        /// <param name="respondentKey">The respondent key.</param>
        /// <param name="userQuery">The Facebook query.</param>
        /// <returns>IFacebookData</returns>
        IFacebookData GetData(string surveyId, string respondentKey, string userQuery);
    }
}
