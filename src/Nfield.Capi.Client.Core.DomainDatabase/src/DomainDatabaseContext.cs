/*
 * Maps a local SQLite database file onto entity classes through Entity Framework Core. Filename
 * must be set before the context is first used, because OnConfiguring reads it then. When no
 * options were passed in, OnConfiguring builds the connection string from Filename, swaps in
 * RetrievableRelationalConnection as the connection service and hands EF a shared memory cache.
 * OnModelCreating declares the composite keys, column types, required columns and database
 * defaults. The DbSet properties expose each mapped entity for queries and saves.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.DomainDatabase.Exceptions;
using Nfield.Capi.Client.Core.DomainDatabase.Models;
using System;

namespace Nfield.Capi.Client.Core.DomainDatabase
{
    [TordeRia.DependencyInjection.Binding(typeof(IDomainDatabaseContext))]
    public class DomainDatabaseContext : DbContext, IDomainDatabaseContext
    {
        /// <summary>
        /// Path of the SQLite file. EF builds a context's options once, on first use, so changing
        /// this afterwards does not move that instance to another file.
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// Passes no options to DbContext, so IsConfigured is false in OnConfiguring and that
        /// method supplies the whole configuration.
        /// </summary>
        public DomainDatabaseContext()
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            TordeRia.Ensure.ArgumentNotNull(optionsBuilder, nameof(optionsBuilder));

            // This check comes before IsConfigured, so even a context given ready-made options
            // throws when Filename is null, empty or whitespace. For example, a Filename of " "
            // raises DatabaseFileIsNotSetException on the first query or save.
            if (string.IsNullOrWhiteSpace(this.Filename))
            {
                throw new DatabaseFileIsNotSetException();
            }

            if (!optionsBuilder.IsConfigured)
            {
                // The path goes into the connection string as it stands: a Filename of data.db
                // gives "Filename=data.db".
                optionsBuilder.UseSqlite($"Filename={this.Filename}");

                // Wherever this context's internal services resolve IRelationalConnection, EF
                // creates RetrievableRelationalConnection instead of the default SQLite
                // connection.
                optionsBuilder.ReplaceService<IRelationalConnection, RetrievableRelationalConnection>();

                // EF uses this IMemoryCache for its internal caches, such as compiled queries, so
                // every context configured here shares the same cached entries.
                optionsBuilder.UseMemoryCache(MemoryCacheProvider.MemoryCache);
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Address>(entity =>
            {
                // The key spans three columns, so the same AddressId may occur once per sampling
                // point and survey.
                entity.HasKey(e => new { e.AddressId, e.SamplingPointId, e.SurveyId });

                entity.Property(e => e.AddedDate)
                    .HasColumnType("DATETIME");

                entity.Property(e => e.AppointmentDate).HasColumnType("DATETIME");

                entity.Property(e => e.AppointmentEndDate).HasColumnType("DATETIME");

                entity.Property(e => e.LastContactDate)
                    .HasColumnType("DATETIME");

                // The two foreign key columns match SamplingPoint's composite key in the same
                // order. With ClientSetNull, deleting a SamplingPoint makes EF set these columns
                // to null on tracked Addresses. It does not cascade the delete to them.
                entity.HasOne(d => d.SamplingPoints)
                    .WithMany(p => p.Addresses)
                    .HasForeignKey(d => new { d.SamplingPointId, d.SurveyId })
                    .OnDelete(DeleteBehavior.ClientSetNull);
            });

            modelBuilder.Entity<Contact>(entity =>
            {
                entity.HasKey(e => e.ContactId);

                entity.Property(e => e.AddressId).IsRequired();

                entity.Property(e => e.EndContactDate)
                    .HasColumnType("DATETIME");

                entity.Property(e => e.EndInterviewDate)
                    .HasColumnType("DATETIME");

                entity.Property(e => e.InterviewerId).IsRequired();

                // If a row is inserted without a value, the database fills IsFinal with 0.
                entity.Property(e => e.IsFinal)
                    .HasColumnType("BOOLEAN")
                    .HasDefaultValueSql("0");

                entity.Property(e => e.SamplingPointId).IsRequired();

                entity.Property(e => e.StartContactDate)
                    .IsRequired()
                    .HasColumnType("DATETIME");

                entity.Property(e => e.StartInterviewDate)
                    .HasColumnType("DATETIME");

                entity.Property(e => e.SurveyId).IsRequired();

                // The three columns must match Address's key (AddressId, SamplingPointId,
                // SurveyId) in the same order, so each Contact points to exactly one Address row.
                entity.HasOne(d => d.Addresses)
                    .WithMany(p => p.Contacts)
                    .HasForeignKey(d => new { d.AddressId, d.SamplingPointId, d.SurveyId })
                    .OnDelete(DeleteBehavior.ClientSetNull);
            });

            modelBuilder.Entity<InterviewResult>(entity =>
            {
                entity.HasKey(e => e.InterviewId);

                entity.Property(e => e.IsIntermediate)
                    .HasColumnType("BOOLEAN")
                    .HasDefaultValueSql("0");

                entity.Property(e => e.IsModified).HasColumnType("BOOLEAN");

                entity.Property(e => e.IsTest).HasColumnType("BOOLEAN");

                entity.Property(e => e.LastContactDate)
                    .HasColumnType("DATETIME");

                entity.Property(e => e.PartialSyncDone).HasColumnType("BOOLEAN");

                // The property name and the column name differ only in case: SurveyEtag is stored
                // in a column called SurveyETag.
                entity.Property(e => e.SurveyEtag)
                    .HasColumnType("BIGINT")
                    .HasColumnName("SurveyETag");

                entity.Property(e => e.SurveyId).IsRequired();
            });

            modelBuilder.Entity<Paradata>(entity =>
            {
                // Each survey, interview and Type combination holds at most one Paradata row.
                entity.HasKey(e => new { e.SurveyId, e.InterviewId, e.Type });

                entity.Property(e => e.Value).IsRequired();
            });

            modelBuilder.Entity<RawInterviewResult>(entity =>
            {
                // The anonymous object has a single member, so the key is just
                // RawInterviewResultId.
                entity.HasKey(e => new
                {
                    e.RawInterviewResultId
                });

                entity.Property(e => e.Data).IsRequired();

                entity.Property(e => e.InterviewerId).IsRequired();

                entity.Property(e => e.LogTime)
                    .IsRequired()
                    .HasColumnType("DATETIME");
            });

            modelBuilder.Entity<ResponseCode>(entity =>
            {
                entity.HasKey(e => e.ResponseCode1);

                // The ResponseCode1 property is stored in a column named ResponseCode.
                // ValueGeneratedNever stops EF from expecting the database to generate the key, so
                // each inserted code must carry its own value.
                entity.Property(e => e.ResponseCode1).HasColumnName("ResponseCode").ValueGeneratedNever();

                entity.Property(e => e.AllowAppointment)
                    .HasColumnType("BOOLEAN");

                entity.Property(e => e.IsDefinite)
                    .HasColumnType("BOOLEAN");

                entity.Property(e => e.IsSelectable)
                    .HasColumnType("BOOLEAN");
            });

            modelBuilder.Entity<SamplingPoint>(entity =>
            {
                entity.HasKey(e => new { e.SamplingPointId, e.SurveyId });

                entity.Property(e => e.FieldworkOfficeId).IsRequired();

                entity.Property(e => e.InterviewerId).IsRequired();

                entity.Property(e => e.Name).IsRequired();
            });

            modelBuilder.Entity<Survey>(entity =>
            {
                entity.HasKey(e => e.SurveyId);

                // Surveys inserted without a value start with IsLastSyncSuccessful set to 1.
                entity.Property(e => e.IsLastSyncSuccessful)
                    .HasColumnType("BOOLEAN")
                    .HasDefaultValueSql("1");

                entity.Property(e => e.SurveyName).IsRequired();
            });

            modelBuilder.Entity<SurveyAuditLog>(entity =>
            {
                // Audit entries are unique per interview and SequentialOrder, so two entries of
                // one interview cannot share an order number.
                entity.HasKey(e => new { e.InterviewId, e.SequentialOrder });

                entity.Property(e => e.ElapsedTime).HasColumnType("DOUBLE");

                entity.Property(e => e.NavigationAction).IsRequired();

                entity.Property(e => e.QuestionId).IsRequired();

                entity.Property(e => e.SurveyId).IsRequired();
            });

            modelBuilder.Entity<SurveyResponseCode>(entity =>
            {
                entity.HasKey(e => new { e.SurveyId, e.ResponseCode });

                entity.Property(e => e.AllowAppointment)
                    .HasColumnType("BOOLEAN");

                entity.Property(e => e.IsDefinite)
                    .HasColumnType("BOOLEAN");

                entity.Property(e => e.IsSelectable)
                    .HasColumnType("BOOLEAN");
            });

            modelBuilder.Entity<SurveySetting>(entity =>
            {
                // Naming the member Setting explicitly gives the same key as (SurveyId, Setting).
                entity.HasKey(e => new { e.SurveyId, Setting = e.Setting });

                entity.Property(e => e.Value)
                    .IsRequired();
            });

            modelBuilder.Entity<SurveyTranslation>(entity =>
            {
                // Each survey may hold one text per language and translation name.
                entity.HasKey(e => new { e.SurveyId, e.LanguageName, e.TranslationName });

                entity.Property(e => e.TranslationText).IsRequired();
            });

            modelBuilder.Entity<SyncHistory>(entity =>
            {
                entity.HasKey(e => new { e.SyncHistoryId });

                entity.Property(e => e.LastSynchronization)
                    .IsRequired()
                    .HasColumnType("DATETIME");

                entity.Property(e => e.SyncResult).IsRequired();

                entity.Property(e => e.SyncType).IsRequired();
            });
        }

        /// <summary>
        /// These sets are virtual, so a derived type can override them.
        /// </summary>
        public virtual DbSet<Address> Addresses { get; set; }
        public virtual DbSet<Contact> Contacts { get; set; }
        public virtual DbSet<InterviewResult> InterviewResults { get; set; }
        public virtual DbSet<Paradata> Paradata { get; set; }
        public virtual DbSet<RawInterviewResult> RawInterviewResults { get; set; }
        public virtual DbSet<ResponseCode> ResponseCodes { get; set; }
        public virtual DbSet<SamplingPoint> SamplingPoints { get; set; }
        public virtual DbSet<Survey> Surveys { get; set; }
        public virtual DbSet<SurveyAuditLog> SurveyAuditLogs { get; set; }
        public virtual DbSet<SurveyResponseCode> SurveyResponseCodes { get; set; }
        public virtual DbSet<SurveySetting> SurveySettings { get; set; }
        public virtual DbSet<SurveyTranslation> SurveyTranslations { get; set; }
        public virtual DbSet<SyncHistory> SyncHistory { get; set; }
    }
}
