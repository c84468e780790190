/*
 * Display data for one contact attempt, with its start time, finality and response code.
 */
namespace Nfield.Capi.Client.Core.Model
{
    using System;

    public class ContactViewModel
    {
        public string ContactId { get; set; }
        public DateTime StartContactDate { get; set; }

        public int? ResponseCode { get; set; }
        public bool IsFinal { get; set; }
        public string ResponseCodeDescription { get; set; }

        /// <summary>
        /// Prefers a non-blank description, then the code as text, then "-" when there is no code.
        /// For example, code 3 with description " " shows "3".
        /// </summary>
        public string DisplayedResponseCode
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.ResponseCodeDescription))
                {
                    return this.ResponseCodeDescription;
                }

                if (!this.ResponseCode.HasValue)
                {
                    return "-";
                }

                return this.ResponseCode.ToString();
            }
        }
    }
}
