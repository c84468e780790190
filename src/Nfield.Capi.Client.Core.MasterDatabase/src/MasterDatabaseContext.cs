/*
 * Entity Framework Core context over a SQLite file named by Filename, holding domain and user
 * records. On first use it builds its connection from Filename. It swaps in a custom relational
 * connection and the cache from MemoryCacheProvider, then maps column rules for both tables, so
 * Filename has to be set before the first query or save.
 */
using Microsoft.EntityFrameworkCore;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.MasterDatabase.Models;

namespace Nfield.Capi.Client.Core.MasterDatabase
{
    [Binding(typeof(IMasterDatabaseContext))]
    public class MasterDatabaseContext : DbContext, IMasterDatabaseContext
    {
        /// <summary>
        /// Read only when the context configures itself, so setting it after the first database
        /// access has no effect.
        /// </summary>
        public string Filename { get; set; }
            
        public virtual DbSet<Domain> Domains { get; set; }

        public virtual DbSet<User> Users { get; set; }

        public MasterDatabaseContext()
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            Ensure.ArgumentNotNull(optionsBuilder, nameof(optionsBuilder));
            // The SQLite setup is added only when no provider was configured beforehand.
            if (!optionsBuilder.IsConfigured)
            {
                optionsBuilder
                    .UseSqlite("Filename=" + Filename)
                    .ReplaceService<Microsoft.EntityFrameworkCore.Storage.IRelationalConnection,
                        RetrievableRelationalConnection>();

                // Hands Entity Framework the cache held by MemoryCacheProvider for its internal
                // caching.
                optionsBuilder.UseMemoryCache(MemoryCacheProvider.MemoryCache);
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Domain>(entity =>
            {
                entity.Property(e => e.DatabaseId).IsRequired();
            });

            modelBuilder.Entity<User>(entity =>
            {
                // Users are keyed by DomainId, so the table holds at most one user per domain.
                entity.HasKey(e => e.DomainId);

                entity.Property(e => e.DomainName).IsRequired();

                entity.Property(e => e.Hash).IsRequired();

                entity.Property(e => e.InterviewerId).IsRequired();

                // Rows inserted without this column get the database default 0, which reads back
                // as false.
                entity.Property(e => e.IsSupervisor)
                    .HasColumnType("BOOLEAN")
                    .HasDefaultValueSql("0");

                entity.Property(e => e.LastLogOn).HasColumnType("DATETIME");

                entity.Property(e => e.NeedsServerAuthentication)
                    .HasColumnType("BOOLEAN")
                    .HasDefaultValueSql("0");

                entity.Property(e => e.Salt).IsRequired();

                entity.Property(e => e.SynchronizationUrl).IsRequired();

                entity.Property(e => e.UserName).IsRequired();
            });
        }
    }
}
