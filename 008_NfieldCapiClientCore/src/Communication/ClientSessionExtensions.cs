/*
 * Adds sign-in to IClientSession: credentials and client version are posted as form values to
 * SignIn, and the reply's status decides between returning SignInData and throwing.
 */
using System;
using System.Collections.Specialized;
using System.Security.Authentication;
using TordeRia;
using TordeRia.Nfield.UserManagement;
using Nfield.Capi.Client.Core.CommandStatusCodes;
using Nfield.Capi.Client.Core.ServerData;

namespace Nfield.Capi.Client.Core.Communication
{
    public static class ClientSessionExtensions
    {
        public static SignInData SignIn(this IClientSession session, string domainName, string userName, string password, string versionNumber)
        {
            return SignIn(session, domainName, userName, password, versionNumber, null);
        }

        public static SignInData SignIn(this IClientSession session, string domainName, string userName, string password, string versionNumber, string domainId)
        {
            Ensure.ArgumentNotNull(session, "session");

            // The shorter overload passes a null domainId, which is still added to the form.
            var data = new NameValueCollection();
            data.Add("DomainName", domainName);
            data.Add("DomainId", domainId);
            data.Add("UserName", userName);
            data.Add("Password", password);
            data.Add("ClientVersion", versionNumber);

            var result = session.PostValues<SignInData>("SignIn", data);

            // An empty reply becomes InvalidOperationException, which AuthenticationHandler does
            // not catch.
            if (result == null)
            {
                throw new InvalidOperationException("No valid response from server");
            }

            // Only these three statuses throw; any other status, success codes included, returns
            // the data to the caller unchanged.
            switch (result.Status)
            {
                case SignInStatusCode.UnsuccessfulServerAuthentication:
                    throw new AuthenticationException();
                case SignInStatusCode.VersionTooLow:
                    throw new ClientVersionException("Client Version too low");
                case SignInStatusCode.DomainInactive:
                    throw new DomainInactiveException();
            }

            return result;
        }
    }
}
