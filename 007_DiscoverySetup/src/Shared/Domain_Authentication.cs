// Setup forms' helper (007, 030): checks an account and password (domain\account, or a local
// account when no domain is given) before a service is changed to run under it.
using System;
using System.DirectoryServices.AccountManagement;

namespace DiscoverySetup
{
    public class Domain_Authentication
    {
        private readonly string _account;
        private readonly string _password;
        private readonly string _domain;

        /// <summary>Why the last IsValid call failed; empty when it succeeded.</summary>
        public string ValidationMessage { get; private set; }

        public Domain_Authentication(string account, string password, string domain)
        {
            _account = account;
            _password = password;
            _domain = domain;
            ValidationMessage = "";
        }

        public bool IsValid()
        {
            ValidationMessage = "";
            try
            {
                using (PrincipalContext context = String.IsNullOrEmpty(_domain)
                    ? new PrincipalContext(ContextType.Machine)
                    : new PrincipalContext(ContextType.Domain, _domain))
                {
                    if (context.ValidateCredentials(_account, _password))
                        return true;
                }
                ValidationMessage = "The user name or password is incorrect.";
            }
            catch (Exception ex)
            {
                ValidationMessage = ex.Message;
            }
            return false;
        }
    }
}
