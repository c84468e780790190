using System;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Contains all the information that is required to create a answer-set that will be persisted together with the
    /// related question  
    /// </summary>
    /// <remarks>This class enables xml serialization in combination with POCO</remarks>
    [Serializable]
    public class InterviewData
    {
        /// <summary>
        /// The ID of the interview session
        /// </summary>
        public string InterviewId { get; set; }

        /// <summary>
        /// The interview service ID
        /// </summary>
        public string InterviewServiceId { get; set; }

        /// <summary>
        /// The request ID
        /// </summary>
        public string RequestId { get; set; }

        /// <summary>
        /// The ID of the current question / screen
        /// </summary>
        public string ScreenId { get; set; }

        /// <summary>
        /// The running (historical) order which the screen was opened in
        /// </summary>
        public int HistoryOrder { get; set; }

        /// <summary>
        /// The name of the current question template
        /// </summary>
        public string Template { get; set; }

        /// <summary>
        /// The answer given by the respondent or interviewer in reply to a single category item / question
        /// </summary>
        public IEnumerable<Answer> Answers { get; set; }
    }
}
