/*
 * Declares a logging contract with four severities, each of which can optionally take an
 * exception, the install operations the wizard can run, and IIS version identifiers.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint.Administration;

namespace CodePlex.SharePointInstaller
{
    public interface ILog
    {
        void Info(object message);
        void Info(object message, Exception t);
        void Warn(object message);
        void Warn(object message, Exception t);
        void Error(object message);
        void Error(object message, Exception t);
        void Fatal(object message);
        void Fatal(object message, Exception t);
    }

    /// <summary>
    /// Has no access modifier, so it is internal to the assembly; the explicit values 0 to 3 fix
    /// each operation's number.
    /// </summary>
    enum InstallOperation
    {
        Install = 0,
        Upgrade = 1,
        Repair = 2,
        Uninstall = 3,
    }

    ///<exclude/>
    public enum WebServerType
    {
        ///<exclude />
        IIS4 = 0,
        ///<exclude />
        IIS5 = 1,
        ///<exclude />
        IIS6 = 2,
        ///<exclude />
        IIS7 = 3
    }
}
