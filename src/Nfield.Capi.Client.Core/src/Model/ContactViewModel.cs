/*
 * One contact attempt with its outcome, for display.
 */
using System;

namespace Nfield.Capi.Client.Core.Model
{
    public class ContactViewModel
    {
        public string ContactId  { get; set; }
        public DateTime StartContactDate { get; set; }
        public int? ResponseCode { get; set; }
        public bool IsFinal { get; set; }
        public string ResponseCodeDescription { get; set; }

        public string DisplayedResponseCode
        {
            get
            {
                // Unlike AddressViewModel, a blank or whitespace-only description also falls back,
                // first to the code and then to "-".
                return string.IsNullOrWhiteSpace(ResponseCodeDescription) ? ((ResponseCode == null) ? "-" : ResponseCode.ToString()) : ResponseCodeDescription;
            }
        }
    }
}
