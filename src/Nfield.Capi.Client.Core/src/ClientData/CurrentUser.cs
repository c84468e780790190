/*
 * Holds the signed-in user's session values in one private record: domain, survey, sampling point,
 * address, credentials, keys, sync session and navigation target. Every property reads and writes
 * through that record. Reset swaps in a fresh empty record, BackUp remembers the current one and
 * Restore puts the remembered one back, so a caller can switch to a temporary context and return.
 * BackUp keeps a reference, not a copy, so changes made before the next Reset still show after
 * Restore. The class is bound as a singleton, so all resolvers share this state.
 */
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.ClientData
{
    [Binding(typeof(ICurrentUser), Behavior = BindingBehavior.Singleton)]
    public class CurrentUser : ICurrentUser
    {
        /// <summary>
        /// The shared instance the resolver hands out, for code that is not given ICurrentUser.
        /// </summary>
        public static ICurrentUser Current
        {
            // Resolves on every access instead of caching, so it always follows whichever resolver
            // is current at that moment.
            get { return DependencyResolverProvider.Current.Resolve<ICurrentUser>(); }
        }

        public CurrentUser()
        {
            // Creating the record here means property access works on a new instance before Reset
            // is ever called.
            this.Reset();
        }

        public void Reset()
        {            
            // Replaces the record instead of clearing its fields, which leaves any record saved by
            // BackUp untouched.
            _internalCurrentUser = new InternalCurrentUser();
        }

        public void BackUp()
        {            
            // Only the reference is stored; calling BackUp twice keeps just the later record.
            _internalCurrentUserBackup = _internalCurrentUser;
        }

        public void Restore()
        {            
            // Expects BackUp to have been called first, as the backup field is null until then;
            // the backup is not cleared, so the same record can be restored again.
            _internalCurrentUser = _internalCurrentUserBackup;
        }

        public string DomainId
        {
            get
            {
                return _internalCurrentUser.DomainId;
            }
            set
            {                
                _internalCurrentUser.DomainId = value;
            }
        }

        public string SurveyId
        {
            get
            {
                return _internalCurrentUser.SurveyId;
            }
            set
            {                
                _internalCurrentUser.SurveyId = value;
            }
        }

        public string SamplingPointId
        {
            get
            {
                return _internalCurrentUser.SamplingPointId;
            }
            set
            {                
                _internalCurrentUser.SamplingPointId = value;
            }
        }

        public string AddressId
        {
            get
            {
                return _internalCurrentUser.AddressId;
            }
            set
            {                
                _internalCurrentUser.AddressId = value;
            }
        }
        
        public string DomainName
        {
            get
            {
                return _internalCurrentUser.DomainName;
            }
            set
            {
                _internalCurrentUser.DomainName = value;
            }
        }

        public string UserName
        {
            get
            {
                return _internalCurrentUser.UserName;
            }
            set
            {
                _internalCurrentUser.UserName = value;
            }
        }

        public string InterviewerId
        {
            get
            {
                return _internalCurrentUser.InterviewerId;
            }
            set
            {
                _internalCurrentUser.InterviewerId = value;
            }
        }

        public string Password
        {
            get
            {
                return _internalCurrentUser.Password;
            }
            set
            {
                _internalCurrentUser.Password = value;
            }
        }

        public string DefaultTemplateHash
        {
            get
            {
                return _internalCurrentUser.DefaultTemplateHash;
            }
            set
            {
                _internalCurrentUser.DefaultTemplateHash = value;
            }
        }

        public long DefaultTemplateSize
        {
            get
            {
                return _internalCurrentUser.DefaultTemplateSize;
            }
            set
            {
                _internalCurrentUser.DefaultTemplateSize = value;
            }
        }

        public string EncryptionKey
        {
            get
            {
                return _internalCurrentUser.EncryptionKey;
            }
            set
            {
                _internalCurrentUser.EncryptionKey = value;
            }
        }

        /// <summary>
        /// The signing key goes through methods rather than a property; the array reference itself
        /// is stored and returned, so later changes to the caller's array show in the record.
        /// </summary>
        public byte[] GetSigningKey()
        {
            return _internalCurrentUser.SigningKey;
        }

        public void SetSigningKey(byte[] value)
        {
            _internalCurrentUser.SigningKey = value;
        }

        public string SyncSessionId
        {
            get
            {
                return _internalCurrentUser.SyncSessionId;
            }
            set
            {
                _internalCurrentUser.SyncSessionId = value;
            }
        }

        public bool IsSupervisor
        {
            get
            {
                return _internalCurrentUser.IsSupervisor;
            }
            set
            {
                _internalCurrentUser.IsSupervisor = value;
            }
        }

        public NavigationUrl NavigationUrl
        {
            get
            {
                return _internalCurrentUser.NavigationUrl;
            }
            set
            {
                _internalCurrentUser.NavigationUrl = value;
            }
        }

        private InternalCurrentUser _internalCurrentUser;
        private InternalCurrentUser _internalCurrentUserBackup;

        /// <summary>
        /// Plain fields with no logic; a new instance starts with null strings, zero template size,
        /// IsSupervisor false and no NavigationUrl.
        /// </summary>
        private class InternalCurrentUser
        {
            public string DomainId;            
            public string SurveyId;
            public string SamplingPointId;
            public string AddressId;
            public string InterviewId;
            public string DomainName;            
            public string UserName;
            public string InterviewerId;
            public string Password;
            public string DefaultTemplateHash;
            public long DefaultTemplateSize;
            public string EncryptionKey;
            public byte[] SigningKey;
            public string SyncSessionId;
            public bool IsSupervisor;
            public NavigationUrl NavigationUrl;
        }
    }
}
