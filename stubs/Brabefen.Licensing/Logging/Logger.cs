// Stand-in for the licence vendor's SDK: the SDK's log, by level.
namespace Brabefen.Licensing.Logging
{
    public static class Logger
    {
        public static readonly LogWriter Debug = new LogWriter("Debug");
    }
}
