/*
 * Hosts a service implementation in the console for interactive runs. The service name comes from
 * the class's WindowsService attribute, so a class without one fails before OnStart. OnStart runs
 * first. A key loop, case-insensitive and without echo, then calls the matching handler. OnStop
 * runs only after Q ends the loop. An exception thrown by any handler leaves Run without calling
 * OnStop.
 */
using System;

namespace DiscoveryService.Framework
{
    /// <summary>
    /// Runs a service implementation in an interactive console: the keys P, R, C and Q send
    /// pause, continue, the run-now command (222) and stop.
    /// </summary>
    public static class ConsoleHarness
    {
        /// <summary>
        /// Custom command code the C key sends to OnCustomCommand.
        /// </summary>
        private const int RunDiscoveryNowCommand = 222;

        public static void Run(string[] args, IWindowsService service)
        {
            string serviceName = WindowsServiceAttribute.For(service.GetType()).Name;
            bool isRunning = true;

            service.OnStart(args);
            WriteToConsole(ConsoleColor.Green, "{0} started: [Q]uit, [P]ause, [R]esume, [C]ommand 222 (run now)", serviceName);

            while (isRunning)
            {
                // Intercepting the key keeps it from being echoed in front of the coloured status
                // lines.
                ConsoleKeyInfo key = Console.ReadKey(true);
                switch (char.ToUpperInvariant(key.KeyChar))
                {
                    case 'Q':
                        isRunning = false;
                        break;
                    // P and R call the handlers without consulting the attribute's
                    // CanPauseAndContinue flag.
                    case 'P':
                        service.OnPause();
                        WriteToConsole(ConsoleColor.Yellow, "{0} paused", serviceName);
                        break;
                    case 'R':
                        service.OnContinue();
                        WriteToConsole(ConsoleColor.Green, "{0} resumed", serviceName);
                        break;
                    case 'C':
                        service.OnCustomCommand(RunDiscoveryNowCommand);
                        WriteToConsole(ConsoleColor.Green, "{0} sent command {1}", serviceName, RunDiscoveryNowCommand);
                        break;
                    default:
                        // Any other key only prints the help line, and the loop continues.
                        WriteToConsole(ConsoleColor.Red, "Unknown key: [Q]uit, [P]ause, [R]esume, [C]ommand 222");
                        break;
                }
            }

            service.OnStop();
            WriteToConsole(ConsoleColor.Yellow, "{0} stopped", serviceName);
        }

        /// <summary>
        /// Writes in the given colour and then puts back the colour that was set before.
        /// </summary>
        public static void WriteToConsole(ConsoleColor foregroundColor, string format, params object[] formatArguments)
        {
            ConsoleColor originalColor = Console.ForegroundColor;
            Console.ForegroundColor = foregroundColor;
            Console.WriteLine(format, formatArguments);
            Console.ForegroundColor = originalColor;
        }
    }
}
