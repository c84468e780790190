/*
 * A schema step that adds a nullable TEXT CustomDataItems column to SamplingPoints. Existing rows
 * get NULL.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2025_P1_Sprint_06
    {
        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE SamplingPoints ADD CustomDataItems TEXT NULL");
        }
    }
}
