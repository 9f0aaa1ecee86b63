/*
 * Supplies SIP or messaging credentials to the Avaya client SDK as an ICredentialProvider,
 * answering only the first authentication challenge. The constructor's secret goes into
 * UserCredential's password slot. For the HA1 key type it goes into the fourth argument instead,
 * and the other slot is left empty.
 */
using Avaya.ClientServices;
using System.Diagnostics.CodeAnalysis;

namespace AuraPlugin.Shared.Classes
{
    [ExcludeFromCodeCoverage]
    class CredentialProvider : ICredentialProvider { 
        public string Username;
        public string PasswordOrKey;
        public string Domain;
        public Types.Enums.LoginCredentialSecretKeyType SecretKeyType;
        public CredentialProvider(
            string username,
            string passwordOrKey,
            string domain = "",
            Types.Enums.LoginCredentialSecretKeyType secretKeyType = Types.Enums.LoginCredentialSecretKeyType.Password)
        {
            this.Username = username;
            this.PasswordOrKey = passwordOrKey;
            this.Domain = domain;
            this.SecretKeyType = secretKeyType;
        }
        public void OnAuthenticationChallenge(Challenge challenge, CredentialCallback credentialCallback)
        {
            // On any repeated challenge the callback gets null instead of the same credentials
            // that already failed once.
            if (challenge.FailureCount > 0)
            {
                credentialCallback(null);
            }
            else
            {
                UserCredential credential;
                // For example, with type HA1 the call becomes (user, "", domain, key); for
                // Password it is (user, key, domain, "").
                if (SecretKeyType == Types.Enums.LoginCredentialSecretKeyType.HA1)
                {
                    credential = new UserCredential(Username, "", Domain, PasswordOrKey);
                }
                else
                {
                    credential = new UserCredential(Username, PasswordOrKey, Domain, "");
                }
                credentialCallback(credential);
            }

        }
        public void OnCredentialAccepted(Challenge challenge)
        {
        }
        public void OnAuthenticationChallengeCancelled(Challenge challenge)
        {
        }
        public bool SupportsPreEmptiveChallenge()
        {
            return false;
        }
    }
}
