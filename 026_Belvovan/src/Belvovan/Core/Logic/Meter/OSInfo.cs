namespace Belvovan.Core.Logic.Meter
{
    /// <summary>
    /// Operating system details gathered for metering. Being a struct, a default instance has null
    /// strings and zero service pack numbers.
    /// </summary>
    public struct OSInfo
    {
        /// <summary>
        /// The name of the operating system.
        /// Refer: http://msdn.microsoft.com/en-us/library/aa394239
        /// </summary>
        public string Name;

        /// <summary>
        /// Major version number of most recent Service Pack installed on the computer system.
        /// </summary>
        public ulong ServicePackVersionMajor;

        /// <summary>
        /// Minor version number of most recent Service Pack installed on the computer system.
        /// </summary>
        public ulong ServicePackVersionMinor;

        /// <summary>
        /// Date the operating system was installed. Refer http://msdn.microsoft.com/en-us/library/aa387237.
        /// </summary>
        public string InstallDate;

        /// <summary>
        /// Operating system product serial identification number.
        /// Refer: http://msdn.microsoft.com/en-us/library/aa394239
        /// </summary>
        public string ProductCode;

        /// <summary>
        /// Language identifier used by the operating system.
        /// Refer: http://msdn.microsoft.com/en-us/library/aa394239
        /// </summary>
        public string Language;
    }
}
