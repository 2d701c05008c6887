/*
 * Holds login data for a SharePoint server and turns it into one of three kinds of credentials:
 * the current Windows user's default credentials, a domain NetworkCredential, or SharePoint Online
 * credentials. Instances come only from the three factory methods. These set the two flags so that
 * at most one of default mode and online mode is on.
 */
using System;
using System.Net;
using System.Security;
using Microsoft.SharePoint.Client;

namespace SPConnectorLib
{
    /// <summary>
    /// Class for storing remote server login info or use default credentails
    /// </summary>
    class ServerLoginInfo : IEquatable<ServerLoginInfo>
    {
        // Properties
        public readonly string UserName;
        public readonly string Password;
        public readonly string Domain;
        public readonly bool UseDefaultCredentials = true;     // Windows special
        public readonly bool SharePointOnline; 

		public bool Equals(ServerLoginInfo other)
        {
            // Two logins are equal only when user, password, domain and both flags all match.
            return ((UserName == other.UserName) &&
                    (Password == other.Password) &&
                    (Domain == other.Domain) &&
                    (UseDefaultCredentials == other.UseDefaultCredentials) &&
                    (SharePointOnline == other.SharePointOnline));
        }

        public ICredentials GetCredentials()
        {
            // Priority to windows login
            if (UseDefaultCredentials)
            {
                // Default mode takes priority over everything else and ignores user, password and
                // domain.
                return CredentialCache.DefaultCredentials;
            }

            if (!SharePointOnline)
            {
                return new NetworkCredential(UserName, Password, Domain);
            }

            // SharePointOnlineCredentials takes the password as a SecureString, so the password is
            // copied into one character by character. A null password gives an empty SecureString.
            SecureString ss = new SecureString();
            if (Password != null)
            {
                for (int index = 0; index < Password.Length; index++)
                {
                    ss.AppendChar(Password[index]);
                }
            }
            return new SharePointOnlineCredentials(UserName, ss);
        }

        // Connectors uses these two methods depending on the version of the constructor function
        public static ServerLoginInfo Create(string user, string password, string domain)
        {
            return new ServerLoginInfo(user, password, domain, false, false);
        }

        public static ServerLoginInfo CreateDefault()
        {
            return new ServerLoginInfo(null, null, null, true, false);
        }

        public static ServerLoginInfo CreateOnline(string user, string password)
        {
            return new ServerLoginInfo(user, password, null, false, true);
        }

        private ServerLoginInfo(string user, string password, string domain, bool useDefault, bool spOnline)
        {
            UserName = user;
            Password = password;
            Domain = domain;
            UseDefaultCredentials = useDefault;
            SharePointOnline = spOnline;
        }
    }
}
