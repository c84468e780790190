/*
 * Carries an interview's closed and open-ended answer records and its resume bytes; only code in
 * this assembly can set them.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
   using System.Collections.Generic;

   internal sealed class InterviewAnswerData : IInterviewAnswerData
   {
      #region Public Properties

      public IEnumerable<byte[]> ClosedAnswerData { get; internal set; }

      public IEnumerable<byte[]> OpenEndedAnswerData { get; internal set; }

      public IEnumerable<byte> ResumeData { get; internal set; }

      #endregion
   }
}
