/*
 * Defines the exception thrown for licensing failures. It can carry a LicenseExInfo code, so a
 * catch block can branch on the kind of failure instead of parsing the message. The constructors
 * combine a plain or String.Format-built message, an optional inner exception and an optional
 * code.
 */
using System;

namespace galsaRio.Logic
{
    public class LicenseException : Exception
    {
        /// <summary>
        /// Codes for the kind of licensing problem. Callers read them back through LicenseExType.
        /// </summary>
        public enum LicenseExInfo
        {
            InvalidLicense,
            NoLicenseFoundInDB,
            LicenseFoundInDBNotThisMachine,
            LicenseIsExpired,
            CPUpgrade,
            LicenseLimitExceeded,
            LicenseLimitFarmsExceeded,
            LicenseLimitUserExceeded,
            GrandPermissionsError,
            ReactivationLimitExceeded,
            DisabledLicenseException,
            cpInvalidLicense,
            cpActivationFailed,
            cpLicenseExpired,
            cpUsersExceeded,
            cpFarmsExceeded,
            ExpiredFarm,
            LicDisabled,
            LimitExided,
            NoFarmInDB,
            UserLimitExceeded,
            ExceededUserCount,
            VersionMismatch,
            SaveDate,
            Synchronize,
            LICENSE_EXPIRE_WITHIN_7_DAYS,
            LICENSE_EXPIRE_WITHIN_30_DAYS,
            LICENSE_EXPIRE_WITHIN_60_DAYS,
            LICENSE_EXPIRE_WITHIN_90_DAYS
        }
        /// <summary>
        /// Constructors that take no code leave this at its default, 0, which is InvalidLicense as
        /// the first member. So an exception built without a code reads as InvalidLicense.
        /// </summary>
        public LicenseExInfo LicenseExType { get; set; }
        public LicenseException()
        { }
        public LicenseException(string message) : base(message) { }
        public LicenseException(Exception innerException, string message)
            : base(message, innerException) { }
        public LicenseException(string message, LicenseExInfo LicenseExceptionInfo) : base(message)
        {
            LicenseExType = LicenseExceptionInfo;
        }
        public LicenseException(string message, LicenseExInfo licenseExceptionInfo, Exception innerException) : base(message, innerException)
        {
            LicenseExType = licenseExceptionInfo;
        }
        /// <summary>
        /// The message is built by String.Format. messageFormat must not be null, and every {n}
        /// placeholder needs a matching argument, or FormatException is thrown while the exception
        /// itself is being constructed.
        /// </summary>
        public LicenseException(Exception innerException, string messageFormat, params object[] messageParams)
            : base(String.Format(messageFormat, messageParams), innerException) { }
        public LicenseException(Exception innerException, LicenseExInfo licenseExceptionInfo, string messageFormat, params object[] messageParams)
            : base(String.Format(messageFormat, messageParams), innerException)
        {
            LicenseExType = licenseExceptionInfo;
        }
        /// <summary>
        /// Same formatting rule as above, with a code and no inner exception.
        /// </summary>
        public LicenseException(LicenseExInfo licenseExceptionInfo, string messageFormat, params object[] messageParams)
            : base(String.Format(messageFormat, messageParams))
        {
            LicenseExType = licenseExceptionInfo;
        }
    }
}
