/*
 * Event data that carries the answers, the time the question started and the IBlock. The
 * constructor sets all three. Answers and QuestionStartTime have private setters, while Block can
 * still be changed after construction.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using TordeRia.Nfield.InterviewEngine.QuickCode;
    using System;
    using System.Collections.Generic;

    public class QuestionAnsweredEventArgs : EventArgs
    {
        public QuestionAnsweredEventArgs(
            IEnumerable<Answer> answers, 
            DateTime questionStartTime,
            IBlock block)
        {
            Answers = answers;
            Block = block;
            QuestionStartTime = questionStartTime;
        }

        public IBlock Block { get; set; }

        public IEnumerable<Answer> Answers { get; private set; }

        public DateTime QuestionStartTime { get; private set; }
    }
}
