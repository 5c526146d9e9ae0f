// Stand-in for the maker's cloud services: starts the service from the command line.
// Usage: BrabefenCloudService [http://127.0.0.1:PORT/] [user=password ...] [apikey=KEY:AppName ...]
using System;
using System.Threading;

namespace BrabefenCloudService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string prefix = args.Length > 0 && args[0].StartsWith("http") ? args[0] : "http://127.0.0.1:8089/";
            using (var service = new CloudService(prefix))
            {
                foreach (var arg in args)
                {
                    var pair = arg.Split(new[] { '=' }, 2);
                    if (pair.Length != 2 || arg.StartsWith("http"))
                        continue;
                    if (pair[0] == "apikey")
                    {
                        var keyName = pair[1].Split(new[] { ':' }, 2);
                        service.AddApplication(keyName[0], keyName.Length > 1 ? keyName[1] : keyName[0], "Brabefen");
                    }
                    else
                    {
                        service.AddUser(pair[0], pair[1]);
                    }
                }
                service.Start();
                Console.WriteLine("Cloud service stand-in listening on " + prefix);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
