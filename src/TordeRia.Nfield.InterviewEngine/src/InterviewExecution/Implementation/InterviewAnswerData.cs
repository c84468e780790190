/*
 * Carries an interview's closed, open-ended and resume data, with Answers computed on first read
 * from LazyAnswers, which must be set before that read.
 */
using System;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    internal sealed class InterviewAnswerData : IInterviewAnswerData
    {
        public IEnumerable<byte[]> ClosedAnswerData { get; internal set; }

        public IEnumerable<byte[]> OpenEndedAnswerData { get; internal set; }

        public IEnumerable<byte> ResumeData { get; internal set; }

        public IEnumerable<object> Answers { get { return LazyAnswers.Value; } }

        internal Lazy<IEnumerable<object>> LazyAnswers { get; set; }
    }
}
