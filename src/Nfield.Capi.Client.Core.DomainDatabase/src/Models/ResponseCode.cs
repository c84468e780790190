/*
 * Entity for a response code and its description; each of its three flags is nullable, so null
 * means unset.
 */
namespace Nfield.Capi.Client.Core.DomainDatabase.Models
{
    using System;
    
    public class ResponseCode
    {
        public long ResponseCode1 { get; set; }
        public string Description { get; set; }
        public Nullable<bool> IsDefinite { get; set; }
        public Nullable<bool> IsSelectable { get; set; }
        public Nullable<bool> AllowAppointment { get; set; }
    }
}
