/*
 * Exposes collected answers: closed and open-ended answers as byte arrays, resume data as bytes,
 * and answers as objects.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using System.Collections.Generic;

    public interface IInterviewAnswerData
    {
        IEnumerable<byte[]> ClosedAnswerData { get; }

        IEnumerable<byte[]> OpenEndedAnswerData { get; }

        IEnumerable<byte> ResumeData { get; }

        IEnumerable<object> Answers { get; }
    }
}
