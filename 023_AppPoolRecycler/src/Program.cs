/*
 * Recycles an IIS application pool by building an ADSI path from the pool name and an optional
 * machine name, then invoking Recycle on that entry; any exception is reported as a one-line error
 * message.
 */
using System;
using System.DirectoryServices;

namespace AppPoolRecycler
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.WriteLine("Usage:\tapppoolrecycler.exe apppool <machine>\n\tapppoolrecycler.exe mypool <localhost>");
                return;
            }
            try
            {
                string pool = args[0];
                string machine;

                if (args.Length == 2)
                    machine = args[1];
                else
                    machine = "localhost";

                // An empty second argument also falls back to the local machine.
                if (machine == "")
                    machine = "localhost";

                DirectoryEntry de = new DirectoryEntry("IIS://" + machine + "/W3SVC/AppPools/" + pool);
                if (de != null)
                {
                    de.Invoke("Recycle", null);
                    de.Close();
                    de.Dispose();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
        }
    }
}
