/*
 * Creates domains and users through DomainData and UserData the way calling code does, then loads
 * them again by name, so tests work on what storage holds rather than on the objects they filled
 * in. A failed save throws InvalidOperationException, which stops a test at once. NewName hands
 * out host names unique to each call.
 */
using System;
using System.IO;

namespace IMailAPI_NET.Tests
{
    /// <summary>Makes domains and users through the library, as a caller does.</summary>
    public static class Domains
    {
        /// <summary>
        /// The IP defaults to "virtual", and each domain's TopDir is its own subfolder of the test
        /// folder, named after the host.
        /// </summary>
        public static DomainData Add(TempFolder dir, string host, string ip = "virtual", string aliases = "")
        {
            DomainData domain = new DomainData();
            domain.HostName = host;
            domain.IPAddress = ip;
            domain.Aliases = aliases;
            domain.TopDir = Path.Combine(dir.Path, host);
            if (!domain.SaveHost(true))
                throw new InvalidOperationException("domain not saved: " + host);
            return new DomainData(host);
        }

        public static UserData AddUser(string host, string id, string password)
        {
            UserData user = new UserData(host);
            user.UserID = id;
            user.Password = password;
            user.FullName = "User " + id;
            if (!user.SaveUser())
                throw new InvalidOperationException("user not saved: " + id);
            return new UserData(host, id);
        }

        /// <summary>A host name no other test uses.</summary>
        public static string NewName(string prefix)
        {
            // Prefix "a" gives "a", then the first eight of the GUID's 32 hex digits, then
            // ".test": 14 characters in all.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8) + ".test";
        }
    }
}
