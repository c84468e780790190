/*
 * Finds users by domain name, user name and sync URL, or by domain and interviewer ids while
 * updating the URL. Removal takes only a domain id.
 */
using System;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IUsersRepository
    {
        User FindUser(string domainName, string userName, Uri syncUrl);
        
        User FindEquivalentUserAndUpdateUrl(string domainId, string interviewerId, Uri syncUrl);
        
        void AddUser(User user);

        void RemoveUser(string domainId);

        User LastSignedInUser { get; }

        void UpdateUser(User user);
    }
}
