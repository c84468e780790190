/*
 * Collects an interview's answer records and resume state and passes them to the survey for
 * storage. It is an ExecutionContext extension that finds sibling extensions (sample record,
 * position, question data, answer history, randomizer) through the context on first use and caches
 * them until Detach. StoreData depends on the order of its steps and on being attached to a
 * context.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
   using System.Collections.Generic;
   using System.ServiceModel;

   using TordeRia;
   using TordeRia.DependencyInjection;
   using TordeRia.Nfield.InterviewEngine.QuickCode;

   [Binding(typeof(IExtension<ExecutionContext>), AllowMultipleBindings = true)]
   internal class InterviewAnswerDataStorage : IInterviewAnswerDataStorage, IExtension<ExecutionContext>
   {
      #region Constants and Fields

      private readonly IResumeDataFactory _resumeDataFactory;
      private readonly IOldDataFactory _oldDataFactory;
      /// <summary>
      /// Set by Attach and cleared by Detach; StoreData and the lazy lookups below need it.
      /// </summary>
      internal IExecutionContext ExecutionContext;

      /// <summary>
      /// Cached sibling extensions, filled on first property access and cleared on Detach.
      /// </summary>
      private IInterviewSampleRecord _interviewSampleRecord;
      private IPosition _position;
      private IInterviewQuestionData _interviewQuestionData;
      private IAnswerHistory _answerHistory;
      private IRandomizer _randomizer;

      #endregion

      #region Constructors and Destructors

      public InterviewAnswerDataStorage(IResumeDataFactory resumeDataFactory, IOldDataFactory oldDataFactory)
      {
         Ensure.ArgumentNotNull(resumeDataFactory, "resumeDataFactory");
         Ensure.ArgumentNotNull(oldDataFactory, "oldDataFactory");

         _resumeDataFactory = resumeDataFactory;
         _oldDataFactory = oldDataFactory;
      }

      #endregion

      #region Public Methods and Operators

      /// <summary>
      /// Does nothing when the sample record has no record. That check also fills
      /// _interviewSampleRecord, which the final call reads directly.
      /// </summary>
      public void StoreData(string interviewId)
      {
         if (InterviewSampleRecord.Record == null)
         {
            return;
         }

         IResumeData resumeData = _resumeDataFactory.CreateResumeData();
         resumeData.InterviewDuration = this.ExecutionContext.InterviewDuration;

         // Duration and screen count are stored in the question data before the answer records are
         // built from it.
         InterviewQuestionData.StoreInterviewDurationAndScreenCount();

         // The record sequences are copied into lists immediately, before the sample record update
         // and the position change that follow.
         var closedAnswers = new List<byte[]>(_oldDataFactory.CreateURecords(InterviewQuestionData));
         var openEndedAnswers = new List<byte[]>(_oldDataFactory.CreateORecords(InterviewQuestionData));

         InterviewSampleRecord.Update();
         // The position, the randomizer's future numbers and the answer history are all written
         // into the same resume data before its bytes are read below.
         Position.MoveToBeginning(resumeData);
         resumeData.FutureRandomNumbers = Randomizer.FutureNumbers;

         AnswerHistory.SaveFutureAnswers(resumeData);

         var answerData = new InterviewAnswerData
         {
            ClosedAnswerData = closedAnswers,
            OpenEndedAnswerData = openEndedAnswers,
            ResumeData = resumeData.GetData()
         };

         // The end reason is passed to the survey as its integer value.
         this.ExecutionContext.Survey.StoreData(interviewId, _interviewSampleRecord.InterviewNumber, answerData, _interviewSampleRecord.Record, (int)this.ExecutionContext.InterviewEndReason);
      }

      #region IExecutionContextExtension<ExecutionContext> Members

      public void Attach(ExecutionContext owner)
      {
         Ensure.ArgumentNotNull(owner, "owner");
         this.ExecutionContext = owner;
      }

      /// <summary>
      /// Clearing the caches makes a later attach to another context look the extensions up again
      /// rather than reuse the old context's instances.
      /// </summary>
      public void Detach(ExecutionContext owner)
      {
         this.ExecutionContext = null;

         _position = null;
         _answerHistory = null;
         _interviewQuestionData = null;
         _interviewSampleRecord = null;
         _randomizer = null;
      }

      #endregion

      #endregion

      #region Properties

      /// <summary>
      /// When the context has no matching extension, the cache stays null and every access repeats
      /// the lookup.
      /// </summary>
      private IInterviewSampleRecord InterviewSampleRecord
      {
         get { return _interviewSampleRecord ?? (_interviewSampleRecord = this.ExecutionContext.GetExtension<IInterviewSampleRecord>()); }
      }

      private IAnswerHistory AnswerHistory
      {
         get { return _answerHistory ?? (_answerHistory = this.ExecutionContext.GetExtension<IAnswerHistory>()); }
      }

      private IPosition Position
      {
         get { return _position ?? (_position = this.ExecutionContext.GetExtension<IPosition>()); }
      }

      private IRandomizer Randomizer
      {
         get { return _randomizer ?? (_randomizer = this.ExecutionContext.GetExtension<IRandomizer>()); }
      }

      private IInterviewQuestionData InterviewQuestionData
      {
         get { return _interviewQuestionData ?? (_interviewQuestionData = this.ExecutionContext.GetExtension<IInterviewQuestionData>()); }
      }

      #endregion
   }
}
