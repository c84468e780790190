/*
 * Creates and upgrades the master database, which holds a Users table and a Domains table.
 * OnUpgrade runs migrations in the order they are written. Most run when the stored version is
 * below a constant; a few run only inside a version range or at one exact version. All tests read
 * the same unchanged oldVersion.
 */
using System.Data;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Migrations;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Core.DataAccess
{
	/// <summary>
	/// The base call passes no key, unlike DomainDatabaseInitializer.
	/// </summary>
	internal class MasterDatabaseInitializer : DatabaseInitializerBase
	{
		public MasterDatabaseInitializer(ILogger log, IEnvironmentInfo environmentInfo, string databaseName)
			: base(log, environmentInfo, databaseName)
		{
		}

		protected override void OnCreate(IDbConnection connection)
		{
			// Throws before either table is created when the connection is null.
			Ensure.ArgumentNotNull(connection, "connection");
			
			// DomainId is the key, so one row per domain; Hash and Salt are required while Vault
			// and SigningVault are optional. The two BOOLEAN flags default to 0.
			CreateTable(connection, 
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

            // Also keyed by DomainId, so each domain has one DatabaseId and at most one DbVersion.
            CreateTable(connection, @"CREATE TABLE Domains (
                        DomainId TEXT NOT NULL PRIMARY KEY,
                        DatabaseId TEXT NOT NULL,
                        DbVersion INTEGER,
                        EnabledFeatures TEXT NULL)");
		}

		/// <summary>
		/// newVersion is only logged. Since oldVersion is never updated, a step that ran earlier in
		/// this call does not change which later blocks run.
		/// </summary>
		protected override void OnUpgrade(long oldVersion, long newVersion)
		{
            Log.Information("Upgrading database from {0} to {1}", oldVersion, newVersion);

            if (oldVersion < DatabaseVersions.Release_CAPI_Alpha_Sprint_04)
            {
                Log.Information("Running 'Release_CAPI_Alpha_Sprint_04' migration");
                RunTransaction(Release_CAPI_Alpha_Sprint_04.Up);
            }

            if (oldVersion < DatabaseVersions.Release_CAPI_Alpha_Sprint_06)
            {
                Log.Information("Running 'Release_CAPI_Alpha_Sprint_06' migration");
                RunTransaction(Release_CAPI_Alpha_Sprint_06.Up);
            }

            if (oldVersion < DatabaseVersions.Release_CAPI_Alpha_Sprint_09)
            {
                Log.Information("Running 'Release_CAPI_Alpha_Sprint_09' migration");
                RunTransaction(Release_CAPI_Alpha_Sprint_09.Up);
            }

            if (oldVersion < DatabaseVersions.Release_CAPI_Alpha_Sprint_10)
            {
                Log.Information("Running 'Release_CAPI_Alpha_Sprint_10' migration");
                RunTransaction(Release_CAPI_Alpha_Sprint_10.Up);
            }

            if (oldVersion < DatabaseVersions.Release_CAPI_Alpha_Sprint_11)
            {
                Log.Information("Running 'Release_CAPI_Alpha_Sprint_11' migration");
                RunTransaction(Release_CAPI_Alpha_Sprint_11.Up);
            }

            if (oldVersion < DatabaseVersions.Release_CAPI_Alpha_Sprint_12)
            {
                Log.Information("Running 'Release_CAPI_Alpha_Sprint_12' migration");
                RunTransaction(Release_CAPI_Alpha_Sprint_12.Up);
            }

			if (oldVersion < DatabaseVersions.CAPI_Release2_Sprint_02)
			{
				Log.Information("Running 'CAPI_Release2_Sprint_02' migration");
				RunTransaction(CAPI_Release2_Sprint_02.Up);				
			}

			if (oldVersion < DatabaseVersions.CAPI_Release2_Sprint_04)
			{
				Log.Information("Running 'CAPI_Release2_Sprint_04' migration");
				RunTransaction(CAPI_Release2_Sprint_04.Up);
			}

			if (oldVersion < DatabaseVersions.CAPI_Release2_Sprint_06)
			{
				Log.Information("Running 'CAPI_Release2_Sprint_06' migration");
				RunTransaction(CAPI_Release2_Sprint_06.Up);
			}

			if (oldVersion < DatabaseVersions.CAPI_Release2_Sprint_07)
			{
				Log.Information("Running 'CAPI_Release2_Sprint_07' migration");
				RunTransaction(CAPI_Release2_Sprint_07.Up);
			}

			if (oldVersion < DatabaseVersions.CAPI_Release3_Sprint_04)
			{
				Log.Information("Running 'CAPI_Release3_Sprint_04' migration");
				RunTransaction(CAPI_Release3_Sprint_04.Up);
			}

			if (oldVersion < DatabaseVersions.CAPI_Release3_Sprint_05)
			{
				Log.Information("Running 'CAPI_Release3_Sprint_05' migration");
				RunTransaction(CAPI_Release3_Sprint_05.Up);
			}

			if (oldVersion < DatabaseVersions.CAPI_Release3_Sprint_06)
			{
				Log.Information("Running 'CAPI_Release3_Sprint_06' migration");
				RunTransaction(CAPI_Release3_Sprint_06.Up);
			}

            if (oldVersion < DatabaseVersions.CAPI_Q4_Sprint_05)
            {
                Log.Information("Running 'CAPI_Q4_Sprint_05' migration");
                RunTransaction(CAPI_Q4_Sprint_05.Up);
            }

            if (oldVersion < DatabaseVersions.CAPI_Q4_Sprint_06)
            {
                Log.Information("Running 'CAPI_Q4_Sprint_06' migration");
                RunTransaction(CAPI_Q4_Sprint_06.Up);
            }

            if (oldVersion < DatabaseVersions.CAPI_2013_Q4_Sprint_07_Bugfix)
            {
                Log.Information("Running 'CAPI_2013_Q4_Sprint_07_Bugfix' migration");
                RunTransaction(CAPI_2013_Q4_Sprint_07_Bugfix.Up);
            }

            // This block runs CAPI_2013_Q4_Sprint_09_Bugfix.Up, although the log message names
            // CAPI_2013_Q4_Sprint_09.
            if (oldVersion < DatabaseVersions.CAPI_2013_Q4_Sprint_09_Bugfix)
            {
                Log.Information("Running 'CAPI_2013_Q4_Sprint_09' migration");
                RunTransaction(CAPI_2013_Q4_Sprint_09_Bugfix.Up);
            }

            // Runs only when oldVersion lies in the range from CAPI_2013_Q4_Sprint_07_Bugfix
            // inclusive to CAPI_2013_Q4_Sprint_07 exclusive; it applies CAPI_Q4_Sprint_05.Up and
            // CAPI_Q4_Sprint_06.Up again in two separate transactions. If the bugfix constant is
            // not below the Sprint_07 constant, this range is empty.
            if (oldVersion < DatabaseVersions.CAPI_2013_Q4_Sprint_07 && oldVersion >= DatabaseVersions.CAPI_2013_Q4_Sprint_07_Bugfix)
            {
                Log.Information("Running 'CAPI_Q4_Sprint_05 and CAPI_Q4_Sprint_06' migrations");
                RunTransaction(CAPI_Q4_Sprint_05.Up);
                RunTransaction(CAPI_Q4_Sprint_06.Up);                       
            }

            if (oldVersion < DatabaseVersions.CAPI_2013_Q4_Sprint_08)
            {
                Log.Information("Running 'CAPI_2013_Q4_Sprint_08' migration");
                RunTransaction(CAPI_2013_Q4_Sprint_08.Up);
            }

            if (oldVersion < DatabaseVersions.CAPI_2013_Q4_Sprint_09)
            {
                Log.Information("Running 'CAPI_2013_Q4_Sprint_09' migration");
                RunTransaction(CAPI_2013_Q4_Sprint_09.Up);
            }

            // A second range test: only versions from CAPI_2013_Q4_Sprint_07 inclusive up to
            // CAPI_2013_Q4_Sprint_09 exclusive run the Sprint_09 bugfix migration here.
            if (oldVersion >= DatabaseVersions.CAPI_2013_Q4_Sprint_07 && oldVersion < DatabaseVersions.CAPI_2013_Q4_Sprint_09)
            {
                Log.Information("Running 'CAPI_2013_Q4_Sprint_09_Bugfix' migration");
                RunTransaction(CAPI_2013_Q4_Sprint_09_Bugfix.Up);
            }            

	        if (oldVersion < DatabaseVersions.CAPI_2013_Q4_Sprint_10)
	        {
                Log.Information("Running 'CAPI_2013_Q4_Sprint_10' migration");
                RunTransaction(CAPI_2013_Q4_Sprint_10.Up);
	        }

	        // From here on, the migration classes also used by DomainDatabaseInitializer supply
	        // their UpMaster method instead of UpDomain.
	        if (oldVersion < DatabaseVersions.CAPI_2013_Q4_Sprint_11)
	        {
                Log.Information("Running 'CAPI_2013_Q4_Sprint_11' migration");
                RunTransaction(CAPI_2013_Q4_Sprint_11.UpMaster);
	        }
            if (oldVersion < DatabaseVersions.CAPI_2014_Q2_Sprint_01)
            {
                Log.Information("Running 'CAPI_2014_Q2_Sprint_01' migration");
                RunTransaction(CAPI_2014_Q2_Sprint_01.UpMaster);

            }
            if (oldVersion < DatabaseVersions.CAPI_2014_Q2_Sprint_04)
            {
                Log.Information("Running 'CAPI_2014_Q2_Sprint_04' migration");
                RunTransaction(CAPI_2014_Q2_Sprint_04.UpMaster);

            }
            if (oldVersion < DatabaseVersions.CAPI_2014_Q4_Sprint_06)
            {
                Log.Information("Running 'CAPI_2014_Q4_Sprint_06' migration");
                RunTransaction(CAPI_2014_Q4_Sprint_06.UpMaster);

            }

            if (oldVersion < DatabaseVersions.CAPI_2015_Q1_Sprint_05)
            {
                Log.Information("Running 'CAPI_2015_Q1_Sprint_05' migration");
                RunTransaction(CAPI_2015_Q1_Sprint_05.UpMaster);

            }
            // This is an equality test: only a database stored at exactly CAPI_2015_Q1_Sprint_05
            // runs CAPI_2015_Q2_Sprint_05. An older database that just ran the block above does
            // not, because oldVersion still holds its old value.
            if (oldVersion == DatabaseVersions.CAPI_2015_Q1_Sprint_05)
            {
                Log.Information("Running 'CAPI_2015_Q2_Sprint_05' migration");
                RunTransaction(CAPI_2015_Q2_Sprint_05.UpMaster);

            }
            if (oldVersion < DatabaseVersions.CAPI_2015_Q4_Sprint_05)
            {
                Log.Information("Running 'CAPI_2015_Q4_Sprint_05' migration");
                RunTransaction(CAPI_2015_Q4_Sprint_05.UpMaster);
            }
        }
	}
}
