/*
 * Runs three steps in order and stops at the first failure: save the domain, save a user for it,
 * then print what the domain collection enumerates. Exit code 2 means wrong usage, 1 a failed
 * save, and 0 success.
 */
using System;
using System.IO;
using IMailAPI_NET;

namespace Example
{
    /// <summary>
    /// Adds a domain whose top folder lies in the folder given on the command line, and a user
    /// to it, then lists the domains and their users.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe FOLDER");
                return 2;
            }

            DomainData domain = new DomainData();
            domain.HostName = "example.test";
            domain.IPAddress = "virtual";
            // GetFullPath makes a relative argument absolute against the current directory, so
            // "data" run from C:\work gives C:\work\data\example.test.
            domain.TopDir = Path.Combine(Path.GetFullPath(args[0]), "example.test");
            if (!domain.SaveHost(true))
            {
                Console.Error.WriteLine("the domain was not saved");
                return 1;
            }

            // Reached only when SaveHost returned true. The domain name passed here repeats the
            // HostName set above.
            UserData user = new UserData("example.test");
            user.UserID = "postmaster";
            user.Password = "change-me";
            user.FullName = "Postmaster";
            if (!user.SaveUser())
            {
                Console.Error.WriteLine("the user was not saved");
                return 1;
            }

            foreach (DomainData each in new DomainCollection())
            {
                Console.WriteLine("{0} ({1}) in {2}", each.HostName, each.IPAddress, each.TopDir);
                foreach (UserData member in each.GetUsers())
                    Console.WriteLine("  {0}: {1}, {2}", member.UserID, member.FullName, member.UserDir);
            }
            return 0;
        }
    }
}
