/*
 * Carries the stored and target schema versions of a completed upgrade.
 */
using System;

namespace Nfield.Capi.Client.Core.DataAccess
{
	public class DatabaseMigrationCompletedEventArgs : EventArgs
	{
		public long OldVersion { get; set; }
		public long NewVersion { get; set; }
	}
}
