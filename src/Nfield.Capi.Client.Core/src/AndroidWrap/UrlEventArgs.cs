/*
 * Event data that carries a single settable URL string.
 */
using System;

namespace Nfield.Capi.Client.Core.AndroidWrap
{
    public class UrlEventArgs : EventArgs
    {
        public string Url { get; set; }
    }
}
