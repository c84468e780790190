/*
 * Builds and later upgrades the master database, which holds a Users table and a Domains table.
 * OnCreate creates both tables. OnUpgrade walks oldVersion through a chain of threshold checks and
 * hands each matching migration step to RunTransaction in the written order. Unlike the domain
 * chain, this one is not purely ascending: some steps are repeated for a band of old values, and
 * one applies only to an exact value, so which steps run depends on where oldVersion falls.
 */
namespace Nfield.Capi.Client.Core.DataAccess
{
    using System.Data;

    using Nfield.Capi.Client.Core.Migrations;

    using TordeRia;

    using ILogger = Serilog.ILogger;

    /// <summary>
    ///     Database initializer for master database.
    /// </summary>
    internal class MasterDatabaseInitializer : DatabaseInitializerBase
    {
        /// <summary>
        /// Only a logger and a database name reach the base here; unlike the domain initializer, no
        /// key is passed.
        /// </summary>
        public MasterDatabaseInitializer(ILogger log, string databaseName)
            : base(log, databaseName)
        {
        }

        /// <summary>
        /// Called when a SQL database is created.
        /// </summary>
        /// <param name="db">
        /// The db.
        /// </param>
        protected override void OnCreate(IDbConnection db)
        {
            Ensure.ArgumentNotNull(db, "db");

            // Users is keyed by DomainId, so it holds at most one user row per domain. Vault and
            // SigningVault may be null, and NeedsServerAuthentication and IsSupervisor become 0
            // when omitted.
            CreateTable(
                db,
                @"
                    CREATE TABLE Users (
                        DomainId TEXT NOT NULL PRIMARY KEY,
                        DomainName TEXT NOT NULL,                    
                        SynchronizationUrl TEXT NOT NULL,
                        UserName TEXT NOT NULL,
                        InterviewerId TEXT NOT NULL,
                        Hash TEXT NOT NULL,
                        Salt TEXT NOT NULL,
                        Vault TEXT,
                        SigningVault TEXT NULL,
                        LastLogOn DATETIME,
                        NeedsServerAuthentication BOOLEAN default 0,
                        IsSupervisor BOOLEAN default 0
                        )");

            // Domains is also keyed by DomainId and stores one DatabaseId, DbVersion and feature
            // list per domain; no foreign key links it to Users.
            CreateTable(
                db,
                @"CREATE TABLE Domains (
                        DomainId TEXT NOT NULL PRIMARY KEY,
                        DatabaseId TEXT NOT NULL,
                        DbVersion INTEGER,
                        EnabledFeatures TEXT NULL)");
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        protected override void OnUpgrade(long oldVersion, long newVersion)
        {
            Log.Information("Upgrading database from {0} to {1}", oldVersion, newVersion);
            // Each block is an independent if, so a low oldVersion collects every step whose
            // condition it meets, in the order written.
            if (oldVersion < 2)
            {
                Log.Information("Running 'Release_CAPI_Alpha_Sprint_04' migration");
                RunTransaction(Release_CAPI_Alpha_Sprint_04.Up);
            }

            if (oldVersion < 3)
            {
                Log.Information("Running 'Release_CAPI_Alpha_Sprint_06' migration");
                RunTransaction(Release_CAPI_Alpha_Sprint_06.Up);
            }

            if (oldVersion < 6)
            {
                Log.Information("Running 'Release_CAPI_Alpha_Sprint_09' migration");
                RunTransaction(Release_CAPI_Alpha_Sprint_09.Up);
            }

            if (oldVersion < 7)
            {
                Log.Information("Running 'Release_CAPI_Alpha_Sprint_10' migration");
                RunTransaction(Release_CAPI_Alpha_Sprint_10.Up);
            }

            if (oldVersion < 8)
            {
                Log.Information("Running 'Release_CAPI_Alpha_Sprint_11' migration");
                RunTransaction(Release_CAPI_Alpha_Sprint_11.Up);
            }

            if (oldVersion < 9)
            {
                Log.Information("Running 'Release_CAPI_Alpha_Sprint_12' migration");
                RunTransaction(Release_CAPI_Alpha_Sprint_12.Up);
            }

            if (oldVersion < 101)
            {
                Log.Information("Running 'CAPI_Release2_Sprint_02' migration");
                RunTransaction(CAPI_Release2_Sprint_02.Up);
            }

            if (oldVersion < 104)
            {
                Log.Information("Running 'CAPI_Release2_Sprint_04' migration");
                RunTransaction(CAPI_Release2_Sprint_04.Up);
            }

            if (oldVersion < 106)
            {
                Log.Information("Running 'CAPI_Release2_Sprint_06' migration");
                RunTransaction(CAPI_Release2_Sprint_06.Up);
            }

            if (oldVersion < 107)
            {
                Log.Information("Running 'CAPI_Release2_Sprint_07' migration");
                RunTransaction(CAPI_Release2_Sprint_07.Up);
            }

            if (oldVersion < 108)
            {
                Log.Information("Running 'CAPI_Release3_Sprint_04' migration");
                RunTransaction(CAPI_Release3_Sprint_04.Up);
            }

            if (oldVersion < 109)
            {
                Log.Information("Running 'CAPI_Release3_Sprint_05' migration");
                RunTransaction(CAPI_Release3_Sprint_05.Up);
            }

            if (oldVersion < 110)
            {
                Log.Information("Running 'CAPI_Release3_Sprint_06' migration");
                RunTransaction(CAPI_Release3_Sprint_06.Up);
            }

            if (oldVersion < 111)
            {
                Log.Information("Running 'CAPI_Q4_Sprint_05' migration");
                RunTransaction(CAPI_Q4_Sprint_05.Up);
            }

            if (oldVersion < 112)
            {
                Log.Information("Running 'CAPI_Q4_Sprint_06' migration");
                RunTransaction(CAPI_Q4_Sprint_06.Up);
            }

            if (oldVersion < 120)
            {
                Log.Information("Running 'CAPI_2013_Q4_Sprint_07_Bugfix' migration");
                RunTransaction(CAPI_2013_Q4_Sprint_07_Bugfix.Up);
            }

            if (oldVersion < 121)
            {
                Log.Information("Running 'CAPI_2013_Q4_Sprint_09' migration");
                RunTransaction(CAPI_2013_Q4_Sprint_09_Bugfix.Up);
            }

            // This band repeats two earlier steps for old values from 120 through 199. Example:
            // oldVersion 150 skips every block above, runs both steps here, then continues with
            // the blocks from 201 on. oldVersion 110 instead received them above, at thresholds
            // 111 and 112, and skips them here.
            if (oldVersion < 200 && oldVersion >= 120)
            {
                Log.Information("Running 'CAPI_Q4_Sprint_05 and CAPI_Q4_Sprint_06' migrations");
                RunTransaction(CAPI_Q4_Sprint_05.Up);
                RunTransaction(CAPI_Q4_Sprint_06.Up);
            }

            if (oldVersion < 201)
            {
                Log.Information("Running 'CAPI_2013_Q4_Sprint_08' migration");
                RunTransaction(CAPI_2013_Q4_Sprint_08.Up);
            }

            if (oldVersion < 202)
            {
                Log.Information("Running 'CAPI_2013_Q4_Sprint_09' migration");
                RunTransaction(CAPI_2013_Q4_Sprint_09.Up);
            }

            // Old values 200 and 201 receive this step here; values below 121 received it earlier
            // through the threshold-121 block, and values from 121 through 199 receive it in
            // neither place.
            if (oldVersion >= 200 && oldVersion < 202)
            {
                Log.Information("Running 'CAPI_2013_Q4_Sprint_09_Bugfix' migration");
                RunTransaction(CAPI_2013_Q4_Sprint_09_Bugfix.Up);
            }

            if (oldVersion < 203)
            {
                Log.Information("Running 'CAPI_2013_Q4_Sprint_10' migration");
                RunTransaction(CAPI_2013_Q4_Sprint_10.Up);
            }

            if (oldVersion < 204)
            {
                Log.Information("Running 'CAPI_2013_Q4_Sprint_11' migration");
                RunTransaction(CAPI_2013_Q4_Sprint_11.UpMaster);
            }

            if (oldVersion < 207)
            {
                Log.Information("Running 'CAPI_2014_Q2_Sprint_01' migration");
                RunTransaction(CAPI_2014_Q2_Sprint_01.UpMaster);
            }

            if (oldVersion < 208)
            {
                Log.Information("Running 'CAPI_2014_Q2_Sprint_04' migration");
                RunTransaction(CAPI_2014_Q2_Sprint_04.UpMaster);
            }

            if (oldVersion < 209)
            {
                Log.Information("Running 'CAPI_2014_Q4_Sprint_06' migration");
                RunTransaction(CAPI_2014_Q4_Sprint_06.UpMaster);
            }
            
            if (oldVersion < 212)
            {
                Log.Information("Running 'CAPI_2015_Q1_Sprint_05' migration");
                RunTransaction(CAPI_2015_Q1_Sprint_05.UpMaster);
            }

            // This is an equality test, not a less-than: only a database at exactly 212 runs this
            // step. Example: oldVersion 211 runs the threshold-212 step above, skips this one,
            // then runs the threshold-216 step, while oldVersion 212 runs this step and the
            // threshold-216 step.
            if (oldVersion == 212)
            {
                Log.Information("Running 'CAPI_2015_Q2_Sprint_05' migration");
                RunTransaction(CAPI_2015_Q2_Sprint_05.UpMaster);
            }

            // An oldVersion of 216 or higher runs no step at all.
            if (oldVersion < 216)
            {
                Log.Information("Running 'CAPI_2015_Q4_Sprint_05' migration");
                RunTransaction(CAPI_2015_Q4_Sprint_05.UpMaster);
            }
        }
    }
}
