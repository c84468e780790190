/*
 * Creates the first Addresses, Contacts and ResponseCodes tables, linked by foreign keys: each
 * address refers to one SamplingPoints row identified by SamplingPointId and SurveyId, and each
 * contact refers to one address.
 */
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Entities;
using Nfield.Migrations;
using Nfield.Services.Entities;
using System.Data;

namespace Nfield.Capi.Client.Core.Migrations
{
	internal static class CAPI_Q4_Sprint_05
	{
		public static void Up(IDbConnection db)
		{
            db.ExecSQL(@"
                    CREATE TABLE Addresses (
                        AddressId TEXT NOT NULL PRIMARY KEY,
                        SamplingPointId TEXT NOT NULL,
                        SurveyId TEXT NOT NULL,
                        Details TEXT NOT NULL,
                        FOREIGN KEY (SamplingPointId, SurveyId) REFERENCES SamplingPoints (SamplingPointId, SurveyId)
                        )");
			// Every column here is required, so each contact row must carry a ContactDate, a
			// ResponseCode and an IsFinal value.
			db.ExecSQL(@"
                    CREATE TABLE Contacts (
                        ContactId TEXT NOT NULL PRIMARY KEY,
                        AddressId TEXT NOT NULL,
                        ContactDate DATETIME NOT NULL,
                        ResponseCode INTEGER NOT NULL,
                        IsFinal BOOLEAN NOT NULL,
                        FOREIGN KEY (AddressId) REFERENCES Addresses (AddressId)
                        )");
			// Codes are keyed per DomainId, so the same ResponseCode number can exist once in each
			// domain.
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
