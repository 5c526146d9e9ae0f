/*
 * State names a job definition may hold, kept as plain strings.
 */
namespace Brabefen.Cloud.Core.Server.Constants
{
    public static class WellKnownJobDefinitionStates
    {
        public const string New = "New";
        public const string Scheduled = "Scheduled";
        public const string Historical = "Historical";
    }
}
