/*
 * Adds the address and contact tables for sampling-point fieldwork, plus a response-code lookup,
 * by issuing three CREATE TABLE statements through ExecSQL in a fixed order.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_Q4_Sprint_05
    {
        public static void Up(IDbConnection db)
        {
            // The composite foreign key must match the (SamplingPointId, SurveyId) primary key of
            // SamplingPoints.
            db.ExecSQL(@"
                    CREATE TABLE Addresses (
                        AddressId TEXT NOT NULL PRIMARY KEY,
                        SamplingPointId TEXT NOT NULL,
                        SurveyId TEXT NOT NULL,
                        Details TEXT NOT NULL,
                        FOREIGN KEY (SamplingPointId, SurveyId) REFERENCES SamplingPoints (SamplingPointId, SurveyId)
                        )");

            // Created after Addresses because its foreign key points at Addresses.AddressId, and
            // one address can carry many contacts.
            db.ExecSQL(@"
                    CREATE TABLE Contacts (
                        ContactId TEXT NOT NULL PRIMARY KEY,
                        AddressId TEXT NOT NULL,
                        ContactDate DATETIME NOT NULL,
                        ResponseCode INTEGER NOT NULL,
                        IsFinal BOOLEAN NOT NULL,
                        FOREIGN KEY (AddressId) REFERENCES Addresses (AddressId)
                        )");

            // Keyed by domain and code together, so each domain holds its own response-code list.
            db.ExecSQL(@"
                    CREATE TABLE ResponseCodes (
                        DomainId TEXT NOT NULL,
                        ResponseCode INTEGER NOT NULL,
                        Description TEXT,
                        PRIMARY KEY (DomainId, ResponseCode)
                        )");
        }
    }
}
