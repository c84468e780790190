/*
 * A domain step whose UpDomain runs no SQL, leaving the schema and data unchanged.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2019_Q3_Sprint_03_Hotfix_02
    {
        public static void UpDomain(IDbConnection db) { }
    }
}
