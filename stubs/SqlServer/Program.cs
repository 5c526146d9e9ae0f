// SQL Server stand-in: the program. Arguments: ADDRESS (127.0.0.1:1433) DATAFOLDER LOGIN:PASSWORD...
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace SqlServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServer.exe ADDRESS(127.0.0.1:1433) DATAFOLDER LOGIN:PASSWORD...");
                return 1;
            }
            string[] address = (args[0] == "" ? "127.0.0.1:1433" : args[0]).Split(':');
            var logins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 2; i < args.Length; i++)
            {
                int colon = args[i].IndexOf(':');
                logins[args[i].Substring(0, colon)] = args[i].Substring(colon + 1);
            }
            var server = new TdsServer(new Engine(args[1], logins),
                new IPEndPoint(IPAddress.Parse(address[0]), address.Length > 1 ? int.Parse(address[1]) : 1433));
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on " + args[0] + ", data in " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
