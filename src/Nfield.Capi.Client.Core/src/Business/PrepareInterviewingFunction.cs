/*
 * Prepares the device to start or resume an interview and reports success as a boolean instead of
 * throwing. ExecuteAsync first starts location capture for the survey. When the context names an
 * address, sampling point and survey, it records a non-final contact stamped with the start time
 * and clears any appointment on that address. It then sets up the current interview repository,
 * stores recovery dates when a resumed interview still has temporary data, and waits for the
 * interview service. The contact is built after capture starts so it can take the last known
 * location.
 */
namespace Nfield.Capi.Client.Core.Business
{
    using System;
    using System.Threading.Tasks;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Commands;
    using Nfield.Capi.Client.Core.Commands.Cmdlets;
    using Nfield.Capi.Client.Core.CommandParameters;
    using Nfield.Capi.Client.Core.Infrastructure;
    using Nfield.Capi.Client.Core.Localization;
    using Nfield.Capi.Client.Core.Repositories;
    using Nfield.Capi.Client.Core.Utilities;

    using TordeRia;
    using TordeRia.Counters;
    using TordeRia.DependencyInjection;
    using TordeRia.Utilities;

    using Serilog;

    [Binding(typeof(IPrepareInterviewingFunction), Behavior = BindingBehavior.MultiInstance)]
    public class PrepareInterviewingFunction : IPrepareInterviewingFunction
    {
        #region Fields

        private readonly ILogger _logger;

        private readonly ICmdletInvoker _cmdletInvoker;

        private readonly ISurveyLocationCapture _surveyLocationCapture;

        private readonly IPerformanceMeter _performanceMeter;

        private readonly IInterviewWriter _interviewWriter;

        private readonly IInterviewServiceManager _interviewServiceManager;

        private readonly IContactsRepository _contactsRepository;

        private readonly IAddressesRepository _addressesRepository;

        #endregion

        #region Constructors and Destructors

        public PrepareInterviewingFunction(
            ILogger logger,
            ICmdletInvoker cmdletInvoker,
            ISurveyLocationCapture surveyLocationCapture,
            IPerformanceMeter performanceMeter,
            IInterviewWriter interviewWriter,
            IInterviewServiceManager interviewServiceManager,
            IContactsRepository contactsRepository,
            IAddressesRepository addressesRepository)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(surveyLocationCapture, "surveyLocationCapture");
            Ensure.ArgumentNotNull(performanceMeter, "performanceMeter");
            Ensure.ArgumentNotNull(interviewWriter, "interviewWriter");
            Ensure.ArgumentNotNull(interviewServiceManager, "interviewServiceManager");
            Ensure.ArgumentNotNull(contactsRepository, "contactsRepository");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            // The logger is given this type as its context, so its entries can be told apart from
            // those of other classes sharing the same logger.
            this._logger = logger.ForContext(this.GetType());
            this._cmdletInvoker = cmdletInvoker;
            this._surveyLocationCapture = surveyLocationCapture;
            this._performanceMeter = performanceMeter;
            this._interviewWriter = interviewWriter;
            this._interviewServiceManager = interviewServiceManager;
            this._contactsRepository = contactsRepository;
            this._addressesRepository = addressesRepository;
        }

        #endregion

        #region Public Methods and Operators

        public async Task<bool> ExecuteAsync(IInterviewStartContext interviewStartContext, string interviewerId)
        {
            Ensure.ArgumentNotNull(interviewStartContext, "interviewStartContext");

            try
            {
                // A performance measurement named after this function is started before any other
                // work in the method.
                this._performanceMeter.Start("PrepareInterviewingFunction");
                // Capture is started before the contact is built so that GetLastLocation below can
                // return a position for this survey.
                await this._surveyLocationCapture.StartLocationCaptureAsync(interviewStartContext.SurveyId, true).ConfigureAwait(false);

                // store start contact data in contact table
                if (!string.IsNullOrEmpty(interviewStartContext.AddressId) && !string.IsNullOrEmpty(interviewStartContext.SamplingPointId) && !string.IsNullOrEmpty(interviewStartContext.SurveyId))
                {
                    // One UTC timestamp feeds both start dates and both local-time strings, so
                    // contact start and interview start are identical, for example both 09:15:00
                    // UTC.
                    var date = DateTime.UtcNow;
                    var newContact = new Contact
                    {
                        StartContactDate = date,
                        StartInterviewDate = date,
                        LocalStartContactDate = date.ToLocalTimeString(),
                        LocalStartInterviewDate = date.ToLocalTimeString(),
                        StartContactLocation = this._surveyLocationCapture.GetLastLocation(interviewStartContext.SurveyId),
                        AddressId = interviewStartContext.AddressId,
                        IsFinal = false,
                        SurveyId = interviewStartContext.SurveyId,
                        InterviewerId = interviewerId,
                        SamplingPointId = interviewStartContext.SamplingPointId
                    };

                    // The contact is stored with IsFinal false because the interview has only
                    // begun; a final outcome is recorded elsewhere.
                    this._contactsRepository.StoreContact(newContact, true);

                    // The address is read back by the same three ids to find out whether an
                    // appointment is still pending on it.
                    var address = this._addressesRepository.GetAddress(
                        interviewStartContext.AddressId,
                        interviewStartContext.SamplingPointId,
                        interviewStartContext.SurveyId);
                    // Starting an interview clears a pending appointment. The UTC and local start
                    // and end values are reset together so they never disagree, and the address is
                    // written back only when an appointment was set.
                    if (address.AppointmentDate != null)
                    {
                        address.AppointmentDate = null;
                        address.LocalAppointmentDate = null;
                        address.AppointmentEndDate = null;
                        address.LocalAppointmentEndDate = null;
                        this._addressesRepository.UpdateAddress(address);
                    }
                }

                // This runs whether or not the contact block ran, so a context without an address,
                // sampling point or survey id still gets an interview repository.
                this._cmdletInvoker.SetupCurrentInterviewRepository(
                    interviewStartContext,
                    interviewStartContext.IsInterviewingResuming);

                // Both conditions must hold: a fresh start never stores recovery dates, and
                // neither does a resume without temporary interview data.
                if (interviewStartContext.IsInterviewingResuming && this._interviewWriter.IsTempCapiInterviewDataPresent())
                {
                    // when interviewing is resuming and temporary interview data is present
                    // then store start contact data again in interview data (most likely the interview data
                    // temporary has been written without the 'after answer' event)
                    this._cmdletInvoker.StoreRecoveryDatesParaData();
                }

                // True is returned only after this wait call returns, so callers do not go on
                // before the interview service is waited for.
                this._interviewServiceManager.WaitForServiceRunning();
                return true;
            }
            catch (Exception e)
            {
                // Any exception from the steps above is logged and turned into a false result.
                // Steps that already completed, such as a stored contact or a cleared appointment,
                // are not undone.
                this._logger.Error(e, "PrepareInterviewing exception.");
            }

            return false;
        }

        #endregion
    }
}
