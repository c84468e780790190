/*
 * Declares the contract for a disposable Entity Framework Core context over the domain database: a
 * settable file name, one DbSet per model entity, and SaveChanges to persist the tracked changes.
 */
namespace Nfield.Capi.Client.Core.DomainDatabase
{
    using System;
    using Microsoft.EntityFrameworkCore;

    /// <summary>
    /// Extends IDisposable, so each context instance should be disposed, for example in a using
    /// block, once its queries and saves are done.
    /// </summary>
    public interface IDomainDatabaseContext : IDisposable
    {
        /// <summary>
        /// The interface sets no order between setting Filename and using the sets; any such rule
        /// belongs to the implementing context.
        /// </summary>
        string Filename { get; set; }

        DbSet<Nfield.Capi.Client.Core.DomainDatabase.Models.Address> Addresses { get; set; }
        DbSet<Nfield.Capi.Client.Core.DomainDatabase.Models.Contact> Contacts { get; set; }
        DbSet<Nfield.Capi.Client.Core.DomainDatabase.Models.InterviewResult> InterviewResults { get; set; }
        DbSet<Nfield.Capi.Client.Core.DomainDatabase.Models.Paradata> Paradata { get; set; }
        DbSet<Nfield.Capi.Client.Core.DomainDatabase.Models.RawInterviewResult> RawInterviewResults { get; set; }
        DbSet<Nfield.Capi.Client.Core.DomainDatabase.Models.ResponseCode> ResponseCodes { get; set; }
        DbSet<Nfield.Capi.Client.Core.DomainDatabase.Models.SamplingPoint> SamplingPoints { get; set; }
        DbSet<Nfield.Capi.Client.Core.DomainDatabase.Models.Survey> Surveys { get; set; }
        DbSet<Nfield.Capi.Client.Core.DomainDatabase.Models.SurveyAuditLog> SurveyAuditLogs { get; set; }
        DbSet<Nfield.Capi.Client.Core.DomainDatabase.Models.SurveyResponseCode> SurveyResponseCodes { get; set; }
        DbSet<Nfield.Capi.Client.Core.DomainDatabase.Models.SurveySetting> SurveySettings { get; set; }
        DbSet<Nfield.Capi.Client.Core.DomainDatabase.Models.SurveyTranslation> SurveyTranslations { get; set; }
        /// <summary>
        /// Named in the singular like its model, as is the Paradata set.
        /// </summary>
        DbSet<Nfield.Capi.Client.Core.DomainDatabase.Models.SyncHistory> SyncHistory { get; set; }

        /// <summary>
        /// When implemented by a DbContext, this returns the number of state entries written to the
        /// database.
        /// </summary>
        int SaveChanges();
    }
}
