/*
 * Runs every registered post-domain database migration in turn, passing each the old and new
 * version numbers. The migrations are resolved from the dependency resolver on the first Migrate
 * call, and that set is reused on later calls.
 */
using System;
using System.Collections.Generic;
using TordeRia;
using TordeRia.DependencyInjection;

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
            // Lazy defers ResolveAll until Migrate first reads Value. Building the migrator
            // therefore does not construct any migrations.
            _migrations = new Lazy<IEnumerable<IPostDomainDatabaseMigration>>(ResolveAllMigrations);
        }

        private IEnumerable<IPostDomainDatabaseMigration> ResolveAllMigrations()
        {
            return _resolver.ResolveAll<IPostDomainDatabaseMigration>();
        }

        public void Migrate(long oldVersion, long newVersion)
        {
            // Migrations run in the order the resolver returns them. An exception from one stops
            // the rest.
            foreach (var migration in _migrations.Value)
            {
                migration.Migrate(oldVersion, newVersion);
            }
        }
    }
}
