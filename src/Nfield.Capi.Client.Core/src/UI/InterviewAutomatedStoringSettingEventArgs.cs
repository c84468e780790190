/*
 * Event data carrying the new value of the interview automated storing setting, set at
 * construction and read-only afterwards.
 */
using System;

namespace Nfield.Capi.Client.Core.UI
{
    public class InterviewAutomatedStoringSettingEventArgs : EventArgs
    {
        public bool InterviewAutomatedStoringEnabled { get; private set; }

        public InterviewAutomatedStoringSettingEventArgs(bool automatedStoringEnabled)
        {
            InterviewAutomatedStoringEnabled = automatedStoringEnabled;
        }
    }
}
