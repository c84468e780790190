/*
 * Exception that carries a Screen to its handler; it is built without a message.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    public class InterviewResumeException : Exception
    {
        public InterviewResumeException(Screen screen)
        {
            Screen = screen;
        }

        public Screen Screen { get; private set; }
    }
}
