/*
 * Holds one settable path string as the data of an event.
 */
using System;

namespace Nfield.Capi.Client.Core.Media
{
   public class AndroidMediaManagerEventArgs : EventArgs
    {
        public string CaptureMediaPath { get; set; }
    }
}
