/*
 * Holds the state of one interview run: the survey, the respondent and interviewer keys, timing,
 * styles and template names, and an extension collection through which collaborating components
 * find each other by type. The constructor adds every injected extension and then a variable table
 * built from the questionnaire's variable table. Adding an extension to the WCF
 * ExtensionCollection calls its Attach with this context, and removing or clearing calls Detach.
 * Properties such as IsRightToLeft read other registered extensions, so they depend on those
 * extensions being present.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
   using System;
   using System.Collections.Generic;
   using System.Globalization;
   using System.ServiceModel;

   using TordeRia;
   using TordeRia.Logging;
   using TordeRia.Nfield.InterviewEngine.QuickCode;

   internal sealed class ExecutionContext : IExecutionContext, IExtensibleObject<ExecutionContext>
   {
      #region Constants and Fields

      private readonly IExtensionCollection<ExecutionContext> _extensions;

      private readonly ISurvey _survey;

      private readonly IActionsLog _log;

      #endregion

      #region Constructors and Destructors

      /// <summary>
      /// This constructor leaves the survey, the log and the extension collection null.
      /// </summary>
      internal ExecutionContext()
      {
      }

      public ExecutionContext(IActionsLog log, IEnumerable<IExtension<ExecutionContext>> extensions, IVariableTableFactory variableTableFactory, ISurvey survey)
      {
         Ensure.ArgumentNotNull(log, "log");
         Ensure.ArgumentNotNull(extensions, "extensions");
         Ensure.ArgumentNotNull(variableTableFactory, "variableTableFactory");
         Ensure.ArgumentNotNull(survey, "survey");

         // The logger is named after the class.
         this._log = log.GetLogger(GetType().Name);
         this._survey = survey;
         // The collection is owned by this context, so each Add below attaches the extension to
         // it, in the order the extensions are enumerated.
         this._extensions = new ExtensionCollection<ExecutionContext>(this);
         foreach (IExtension<ExecutionContext> extension in extensions)
         {
            this._log.Verbose("Registering extension {0}", extension.GetType().Name);
            this._extensions.Add(extension);
         }

         // The variable table is added after all injected extensions.
         this._extensions.Add(variableTableFactory.CreateVariableTable(survey.Questionnaire.VariableTable));
      }

      #endregion

      #region Public Properties

      public ISurvey Survey
      {
         get
         {
            return this._survey;
         }
      }

      public IEnumerable<Style> Styles { get; set; }

      /// <summary>
      /// Returns false when no current language is set. Otherwise it finds the nearest INewBlock
      /// above the current block position and returns true only when that block defines the active
      /// language and marks it right-to-left.
      /// </summary>
      public bool IsRightToLeft
      {
         get
         {
            var activeLanguage = this.GetExtension<IVariableValuesHelper>().CurrentLanguage;
            if (string.IsNullOrEmpty(activeLanguage))
            {
               return false;
            }

            IPosition position = this.GetExtension<IPosition>();
            var root = position.Current.Block.FindTypedParent<INewBlock>();
            ILanguageBlock languageBlock = root.FindLanguage(activeLanguage);
            return languageBlock != null && languageBlock.IsRightToLeft;
         }
      }

      public string RespondentKey { get; internal set; }

      public string InterviewerId { get; internal set; }

      public InterviewEndReason InterviewEndReason { get; set; }

      public string TemplateName { get; set; }

      public string ThemeName { get; set; }

      /// <summary>
      /// The template part is upper-cased with the invariant culture: domain D and template "main"
      /// give "D/MAIN"; a null or empty template leaves "D/".
      /// </summary>
      public string MakeFullTemplateName(string template)
      {
         return string.Format(CultureInfo.InvariantCulture, "{0}/{1}", this.Survey.DomainId, string.IsNullOrEmpty(template) ? string.Empty : template.ToUpperInvariant());
      }

      public int SecondsFromPreviousContacts { get; set; }

      /// <summary>
      /// Gets or sets InterviewStartTime. 
      /// </summary>
      /// <remarks>
      /// Setter to be used only in unit tests
      /// </remarks>
      public DateTime InterviewStartTime { get; set; }

      /// <summary>
      /// InterviewStartTime is subtracted from UtcNow, so it must be a UTC time. Example: a start
      /// 90.7 seconds ago with 300 earlier seconds gives 390.7, which the cast truncates to 390.
      /// </summary>
      public int InterviewDuration
      {
         get
         {
            return
               (int)((DateTime.UtcNow - this.InterviewStartTime).TotalSeconds + this.SecondsFromPreviousContacts);
         }
      }

      #endregion

      #region Public Methods and Operators

      /// <summary>
      /// Any object that is not an ExecutionContext extension is rejected with
      /// InvalidOperationException before it reaches the collection.
      /// </summary>
      public void RegisterExtension(object extension)
      {
         Ensure.ArgumentNotNull(extension, "extension");

         var newExtension = extension as IExtension<ExecutionContext>;
         if (newExtension == null)
         {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Class {0} is not an extension", extension.GetType()));
         }

         this.Extensions.Add(newExtension);
      }

      /// <summary>
      /// Returns the first registered extension of the requested type, or the type's default when
      /// none matches.
      /// </summary>
      public TExtension GetExtension<TExtension>()
      {
         return Extensions.Find<TExtension>();
      }

      /// <summary>
      /// Only ExecutionContext extensions are accepted; removing one calls its Detach.
      /// </summary>
      public void RemoveExtension(object oldExtension)
      {
         Ensure.ArgumentNotNull(oldExtension, "oldExtension");
         var ext = oldExtension as IExtension<ExecutionContext>;
         if (ext == null)
         {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Class {0} is not an extension", oldExtension.GetType()));
         }

         this.Extensions.Remove(ext);
      }

      /// <summary>
      /// Detaches every registered extension, including the variable table added by the
      /// constructor.
      /// </summary>
      public void ClearExtensions()
      {
         this.Extensions.Clear();
      }

      #endregion

      #region IExtensibleObject<ExecutionContext> Members

      public IExtensionCollection<ExecutionContext> Extensions
      {
         get
         {
            return this._extensions;
         }
      }

      #endregion
   }
}
