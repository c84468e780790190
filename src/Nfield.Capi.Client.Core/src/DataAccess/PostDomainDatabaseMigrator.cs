/*
 * Runs every registered post-domain migration, in the order the resolver returns them, handing
 * each the same old and new version.
 */
using System.Collections.Generic;
using TordeRia;
using TordeRia.DependencyInjection;
using System;

namespace Nfield.Capi.Client.Core.DataAccess
{
    [Binding(typeof(IPostDomainDatabaseMigrator))]
    internal class PostDomainDatabaseMigrator : IPostDomainDatabaseMigrator
    {
        private readonly IDependencyResolver _resolver;
        private readonly Lazy<IEnumerable<IPostDomainDatabaseMigration>> _migrations;

        public PostDomainDatabaseMigrator(IDependencyResolver resolver)
        {
            Ensure.ArgumentNotNull(resolver, "resolver");

            _resolver = resolver;
            // The migrations are resolved on the first Migrate call, not at construction, and the
            // Lazy keeps that result for later calls.
            _migrations = new Lazy<IEnumerable<IPostDomainDatabaseMigration>>(ResolveAllMigrations);
        }

        private IEnumerable<IPostDomainDatabaseMigration> ResolveAllMigrations()
        {
            return _resolver.ResolveAll<IPostDomainDatabaseMigration>();
        }

        public void Migrate(long oldVersion, long newVersion)
        {
            // No version filtering happens here; each migration receives both numbers. With none
            // registered, the loop does nothing, and an exception stops any later migrations.
            foreach (var migration in _migrations.Value)
            {
                migration.Migrate(oldVersion, newVersion);
            }
        }
    }
}
