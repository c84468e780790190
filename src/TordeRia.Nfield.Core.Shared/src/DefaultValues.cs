/*
 * Holds fixed default settings for the fieldwork system: network ports, dialer settings, survey
 * limits and timings, the default office, and a built-in table of response codes. Every member
 * except DefaultResponseCodes is a compile-time constant. C# copies a constant's value into each
 * referencing assembly at build time, so changing one has no effect there until that assembly is
 * rebuilt. DefaultResponseCodes is a static readonly field that is read at run time. Many dialer
 * and display settings are strings, while the ports and survey limits are ints and the appointment
 * weights are doubles.
 */
#region Using Directives

using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

#endregion

namespace TordeRia.Nfield
{
  /// <summary>
  /// The class has no methods and no mutable state, and nothing here checks or combines the values.
  /// The only object it builds is the response code list, which is created once when the type is
  /// first initialized.
  /// </summary>
  public static class DefaultValues
  {
    /// <summary>
    /// First of six consecutive ports, 7000 through 7005, one per named service; each value is
    /// written out literally and none is computed from another.
    /// </summary>
    public const int DialerPort = 7000;
    public const int GatewayPort = 7001;
    public const int RepositoryPort = 7002;
    public const int SurveyPort = 7003;
    /// <summary>
    /// DialerServicePort (7004) is a different value from DialerPort (7000), and the two names
    /// differ only by the word Service, so take care to pick the right one.
    /// </summary>
    public const int DialerServicePort = 7004;
    /// <summary>
    /// Last of the run at 7005, which keeps all six port values distinct.
    /// </summary>
    public const int FieldworkManagementServicePort = 7005;

    /// <summary>
    /// Uses the same angle-bracket form as DefaultSurveyName and DefaultSurveyId.
    /// </summary>
    public const string DialerServiceName = "<<Dialer>>";
    /// <summary>
    /// Held as the string "0" rather than a bool or int, so code that needs a number has to parse
    /// it.
    /// </summary>
    public const string UseDialer = "0";
    /// <summary>
    /// Another numeric string; nothing in this class lists which mode values are valid.
    /// </summary>
    public const string DialerMode = "1";
    /// <summary>
    /// DialerAbandonedCallRate and DialerNoAnswerTime both hold "20" but are separate constants, so
    /// changing one leaves the other at 20.
    /// </summary>
    public const string DialerAbandonedCallRate = "20";
    public const string DialerNoAnswerTime = "20";
    public const string DialerParameters = "";
    /// <summary>
    /// The five DialerResponse strings "1" to "5" equal the Code values of the first five
    /// DefaultResponseCodes entries below: 1 No answer, 2 Answer device, 3 Busy, 4 Information
    /// tone, 5 Wrong telephone number.
    /// </summary>
    public const string DialerResponseNoAnswer = "1";
    /// <summary>
    /// Matches response code 2, whose description reads "Answer device" rather than "answering
    /// device".
    /// </summary>
    public const string DialerResponseAnsweringDevice = "2";
    /// <summary>
    /// Matches response code 3, Busy, whose RecallTime of 60 is the shortest non-zero recall in the
    /// table.
    /// </summary>
    public const string DialerResponseBusy = "3";
    /// <summary>
    /// Matches response code 4, which has RecallTime 0 and Specification None.
    /// </summary>
    public const string DialerResponseInformationTone = "4";
    /// <summary>
    /// Matches code 5, which, like code 4, is shown in the initial and interrupted-interview lists
    /// but not in the appointment list.
    /// </summary>
    public const string DialerResponseWrongNumber = "5";
    /// <summary>
    /// DialerNumberPrefix and DialerRNumberPrefix both default to "0", but they are separate
    /// constants and can differ.
    /// </summary>
    public const string DialerNumberPrefix = "0";
    public const string DialerRNumberPrefix = "0";
    /// <summary>
    /// Holds the same value, "60", as ReconnectSurveyServiceTimeout, yet the two are separate
    /// constants and can be changed independently.
    /// </summary>
    public const string DialerReconnectStationTimeout = "60";

    /// <summary>
    /// An int, unlike most of the dialer settings above, which are strings.
    /// </summary>
    public const int CatiAllowedConnections = 1;
    /// <summary>
    /// Plain text with a space, unlike the angle-bracketed placeholder names in this class.
    /// </summary>
    public const string UnknownInterviewerName = "Unknown Name";
    public const string ReconnectSurveyServiceTimeout = "60";

    /// <summary>
    /// WatchShowType and HideWatched are stored as the numeric strings "1" and "0"; nothing in this
    /// class maps them to meanings.
    /// </summary>
    public const string WatchShowType = "1";
    public const string HideWatched = "0";

    /// <summary>
    /// DefaultSurveyName and DefaultSurveyId hold the same string, so comparing a value against
    /// either constant gives the same result.
    /// </summary>
    public const string DefaultSurveyName = "<<Default>>";
    public const string DefaultSurveyId = "<<Default>>";

    /// <summary>
    /// An int limit of 5; it is not linked in code to the extra-attempts constant below.
    /// </summary>
    public const int SurveyMaximumContactAttempts = 5;
    /// <summary>
    /// Holds -1, the only negative value among this class's constants, while
    /// SurveyMaximumContactAttempts holds 5; neither is derived from the other.
    /// </summary>
    public const int SurveyDefinitiveAppointmentExtraContactAttempts = -1;
    /// <summary>
    /// Zero, as are SurveyIdaTimeout and both appointment weights below.
    /// </summary>
    public const int SurveyQuotaOvershoot = 0;
    /// <summary>
    /// SurveyAppointmentWeight and SurveyDefinitiveAppointmentWeight are doubles, so they can take
    /// fractional values; both default to 0.0.
    /// </summary>
    public const double SurveyAppointmentWeight = 0.0;
    public const double SurveyDefinitiveAppointmentWeight = 0.0;
    /// <summary>
    /// A plain string rather than a member reference, so a compiler-checked rename elsewhere will
    /// not update it.
    /// </summary>
    public const string SurveyIndicatedSampleOrder = "TTInterviewNumber";
    public const int SurveyIdaTimeout = 0;
    /// <summary>
    /// SurveyAppointmentPre and SurveyAppointmentAfter both hold 15, but changing one does not
    /// change the other.
    /// </summary>
    public const int SurveyAppointmentPre = 15;
    public const int SurveyAppointmentAfter = 15;
    /// <summary>
    /// Holds 10; this is the only constant here whose name states a unit, minutes.
    /// </summary>
    public const int SurveyCheckIntervalMinutesAppointments = 10;

    /// <summary>
    /// Paired with the description below; both are English text.
    /// </summary>
    public const string DefaultFieldworkOfficeName = "Headquarters";
    /// <summary>
    /// A single literal string with no formatting placeholders; its text speaks of adding more
    /// offices and editing this one.
    /// </summary>
    public const string DefaultFieldworkOfficeDescription = "This is the default Fieldwork office. You can add more offices when needed. You can also edit this office to rename it";

    /// <summary>
    /// CA2104 is suppressed because the field is readonly yet refers to a collection object. The
    /// ReadOnlyCollection wrapper permits no adding, removing or replacing of entries, and the
    /// array it wraps is created inline with no other reference to it, so the list of 35 entries is
    /// fixed. Whether an entry's own properties can change depends on IResponseCode and
    /// ResponseCode. The same instance is returned to every reader. Only codes 1, 2 and 28 have
    /// RecallTime 240 and code 3 has 60; every other entry has 0.
    /// </summary>
    [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
    public static readonly ReadOnlyCollection<IResponseCode> DefaultResponseCodes =
      new ReadOnlyCollection<IResponseCode>(new[]
      {
        new ResponseCode
        {
          // Entries run in Code order, 1 to 29 then 101 to 106, and each Code is used once.
          // DisplayOrder is not unique: codes 1 to 9 and 19 use their own number, 10 to 18 all use
          // 1, 20 to 29 use 2, and 101 to 106 use 0. Sorting by DisplayOrder therefore groups code
          // 1 with codes 10 to 18. ShowInInitialList is true for exactly codes 1 to 17, and
          // ShowInAppointmentList only for 6 and 7. Specification Refuse covers exactly codes 8 to
          // 12, and Successful only code 18.
          Code = 1,
          Description = "No answer",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = true,
          RecallTime = 240,
          Specification = Specification.Available,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 1,
        },
        new ResponseCode
        {
          Code = 2,
          Description = "Answer device",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = true,
          RecallTime = 240,
          Specification = Specification.Available,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 2,
        },
        new ResponseCode
        {
          Code = 3,
          Description = "Busy",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = true,
          RecallTime = 60,
          Specification = Specification.Available,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 3,
        },
        new ResponseCode
        {
          Code = 4,
          Description = "Information tone",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = true,
          ShowInInitialList = true,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 4,
        },
        new ResponseCode
        {
          Code = 5,
          Description = "Wrong telephone number",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = true,
          ShowInInitialList = true,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 5,
        },
          new ResponseCode
          {
            Code = 6,
            Description = "Appointment",
            ShowInAppointmentList = true,
            ShowInInterruptedInterviewList = false,
            ShowInInitialList = true,
            RecallTime = 0,
            Specification = Specification.Appointment,
            HasExtraSpecificationOpen = false,
            HasExtraSpecificationWrite = false,
            HasExtraSpecificationCount = false,
            HasExtraSpecificationAskNonresponse = false,
            DisplayOrder = 6,
          },
        new ResponseCode
        {
          Code = 7,
          Description = "Definite appointment",
          ShowInAppointmentList = true,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = true,
          RecallTime = 0,
          Specification = Specification.Appointment,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = true,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 7,
        },
        new ResponseCode
        {
          Code = 8,
          Description = "Refusal (principal)",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = true,
          ShowInInitialList = true,
          RecallTime = 0,
          Specification = Specification.Refuse,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 8,
        },
        new ResponseCode
        {
          Code = 9,
          Description = "Refusal (busy)",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = true,
          ShowInInitialList = true,
          RecallTime = 0,
          Specification = Specification.Refuse,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 9,
        },
        new ResponseCode
        {
          Code = 10,
          Description = "Refusal (not by telephone)",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = true,
          ShowInInitialList = true,
          RecallTime = 0,
          Specification = Specification.Refuse,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 1,
        },
        new ResponseCode
        {
          Code = 11,
          Description = "Refusal (ill/not present)",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = true,
          ShowInInitialList = true,
          RecallTime = 0,
          Specification = Specification.Refuse,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 1,
        },
        new ResponseCode
        {
          Code = 12,
          Description = "Refusal (no approval)",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = true,
          ShowInInitialList = true,
          RecallTime = 0,
          Specification = Specification.Refuse,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 1,
        },
        new ResponseCode
        {
          Code = 13,
          Description = "No company at this address",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = true,
          ShowInInitialList = true,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 1,
        },
        new ResponseCode
        {
          Code = 14,
          Description = "Inactive company",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = true,
          ShowInInitialList = true,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 1,
        },
        new ResponseCode
        {
          Code = 15,
          Description = "Company terminated",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = true,
          ShowInInitialList = true,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 1,
        },
        new ResponseCode
        {
          Code = 16,
          Description = "Outside target group",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = true,
          ShowInInitialList = true,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 1,
        },
        new ResponseCode
        {
          Code = 17,
          Description = "Already questionned",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = true,
          ShowInInitialList = true,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 1,
        },
        new ResponseCode
        {
          Code = 18,
          Description = "Successful",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.Successful,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = true,
          HasExtraSpecificationCount = true,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 1,
        },
        new ResponseCode
        {
          Code = 19,
          Description = "No success, answers written",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = true,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 19,
        },
        new ResponseCode
        {
          Code = 20,
          Description = "System error",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 2,
        },
        new ResponseCode
        {
          Code = 21,
          Description = "Stratification reached",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 2,
        },
        new ResponseCode
        {
          Code = 22,
          Description = "*ABORT",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 2,
        },
        new ResponseCode
        {
          Code = 23,
          Description = "-END",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = true,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = true,
          DisplayOrder = 2,
        },
        new ResponseCode
        {
          Code = 24,
          Description = "Refusals to be retried",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 2,
        },
        new ResponseCode
        {
          Code = 25,
          Description = "Blocked by blacklist",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 2,
        },
        new ResponseCode
        {
          Code = 26,
          Description = "Duplicate interview",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 2,
        },
        new ResponseCode
        {
          Code = 27,
          Description = "Used by survey",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 2,
        },
        new ResponseCode
        {
          Code = 28,
          Description = "Abandoned call",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 240,
          Specification = Specification.Available,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 2,
        },
        new ResponseCode
        {
          Code = 29,
          Description = "Interrupted",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.Appointment,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 2,
        },
        
          new ResponseCode
        {
          Code = 101,
          Description = "Timed out",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.Appointment,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 0,
        },
        new ResponseCode
        {
          Code = 102,
          Description = "Emergency Stop",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.Appointment,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 0,
        },
        new ResponseCode
        {
          Code = 103,
          Description = "Test Interview",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.None,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 0,
        },
        new ResponseCode
        {
          Code = 104,
          Description = "Stopped by interviewer",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.Appointment,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 0,
        },
        new ResponseCode
        {
          Code = 105,
          Description = "Reset by interviewer",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.Appointment,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 0,
        },
        new ResponseCode
        {
          Code = 106,
          Description = "Active",
          ShowInAppointmentList = false,
          ShowInInterruptedInterviewList = false,
          ShowInInitialList = false,
          RecallTime = 0,
          Specification = Specification.Available,
          HasExtraSpecificationOpen = false,
          HasExtraSpecificationWrite = false,
          HasExtraSpecificationCount = false,
          HasExtraSpecificationAskNonresponse = false,
          DisplayOrder = 0,
        },
      });
  }
}
