/*
 * Managed declarations of the Windows Task Scheduler COM interfaces, each bound to its COM type by
 * GUID and marked as a type-equivalent interop type. A caller first connects an ITaskService. From
 * there it either opens a folder with GetFolder to look up, enumerate or register tasks, or builds
 * a new ITaskDefinition with NewTask. A definition is filled through its RegistrationInfo,
 * Triggers, Settings and Actions, then handed to ITaskFolder.RegisterTaskDefinition, which
 * schedules it and returns the IRegisteredTask. Strings cross as BSTR and optional arguments as
 * VARIANTs, and each member's DispId must match the COM type it declares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    /// <summary>
    /// Root of the API; DefaultMember points at TargetServer, whose DispId 0 makes it the default
    /// property.
    /// </summary>
    [Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85")]
    [ComImport]
    [DefaultMember("TargetServer")]
    [TypeIdentifier]
    public interface ITaskService
    {
        /// <summary>
        /// Connect must succeed first; the path "\" opens the root folder, and a failed lookup
        /// surfaces as a COMException.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1)]
        ITaskFolder GetFolder([In][MarshalAs(UnmanagedType.BStr)] string Path);
        /// <summary>
        /// flags is reserved and must be 0; the returned definition schedules nothing until it is
        /// registered through a folder.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(3)]
        ITaskDefinition NewTask([In]uint flags);
        /// <summary>
        /// Each argument is marshaled as a VARIANT and may be omitted; with all four omitted, the
        /// service connects to the local machine as the current user.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void Connect(
            [Optional]
            [MarshalAs(UnmanagedType.Struct)]
            [In] object serverName,
            [Optional]
            [MarshalAs(UnmanagedType.Struct)]
            [In] object user,
            [Optional]
            [MarshalAs(UnmanagedType.Struct)]
            [In] object domain,
            [Optional]
            [MarshalAs(UnmanagedType.Struct)]
            [In] object password);

        /// <summary>
        /// Reports whether Connect has succeeded on this instance.
        /// </summary>
        [DispId(5)]
        bool Connected
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            get;
        }

        /// <summary>
        /// Name of the machine the service is connected to.
        /// </summary>
        [DispId(0)]
        string TargetServer
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

    /// <summary>
    /// Declares only the Enabled, Compatibility and Hidden settings of the COM type.
    /// </summary>
    [Guid("8FD4711D-2D02-4C8C-87E3-EFF699DE127E")]
    [ComImport]
    [TypeIdentifier]
    public interface ITaskSettings
    {
        /// <summary>
        /// When false, the task stays registered but the scheduler does not run it.
        /// </summary>
        [DispId(14)]
        bool Enabled
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(14)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(14)]
            [param: In]
            set;
        }

        /// <summary>
        /// Selects which scheduler version the task definition must stay compatible with.
        /// </summary>
        [DispId(17)]
        _TASK_COMPATIBILITY Compatibility
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(17)]
            get;
            [DispId(17)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// A hidden task is left out of GetTasks unless the caller passes the hidden-task flag.
        /// </summary>
        [DispId(18)]
        bool Hidden
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(18)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(18)]
            [param: In]
            set;
        }
    }

    /// <summary>
    /// Enumerated only through foreach, using the marshaled enumerator below.
    /// </summary>
    [Guid("86627EB4-42A7-41E4-A4D9-AC33A72F2D52")]
    [ComImport]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface IRegisteredTaskCollection : IEnumerable
    {
        /// <summary>
        /// The custom marshaler wraps the COM IEnumVARIANT in an IEnumerator, and DispId -4 is the
        /// standard new-enum id. The new modifier hides IEnumerable.GetEnumerator, so foreach uses
        /// this marshaled version.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// A folder in the scheduler's tree, from which tasks are looked up, listed, registered, and
    /// subfolders reached.
    /// </summary>
    [Guid("8CFAC062-A080-4C15-9A88-AA7C2AF80DFC")]
    [ComImport]
    [TypeIdentifier]
    [DefaultMember("Path")]
        public interface ITaskFolder
    {

        /// <summary>
        /// Full folder path; the root folder is "\".
        /// </summary>
        [DispId(0)]
        string Path
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            get;
        }

        /// <summary>
        /// Accepts a path relative to this folder or an absolute one; a missing task surfaces as a
        /// COMException.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IRegisteredTask GetTask([In][MarshalAs(UnmanagedType.BStr)] string Path);

        /// <summary>
        /// A flags value of 1 includes hidden tasks, while 0 lists only visible ones.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        IRegisteredTaskCollection GetTasks([In] int flags);

        /// <summary>
        /// flags is reserved and must be 0; returns the subfolders of this folder.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        ITaskFolderCollection GetFolders([In] int flags);

        /// <summary>
        /// flags combines creation options; for example 6 is create (2) or update (4), which
        /// replaces a task already at Path. UserId and password are VARIANTs whose meaning depends
        /// on LogonType, and sddl optionally sets a security descriptor.
        /// </summary>
        [DispId(11)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IRegisteredTask RegisterTaskDefinition([In][MarshalAs(UnmanagedType.BStr)] string Path, [In][MarshalAs(UnmanagedType.Interface)] ITaskDefinition pDefinition, [In] int flags, [In][MarshalAs(UnmanagedType.Struct)] object UserId, [In][MarshalAs(UnmanagedType.Struct)] object password, [In] _TASK_LOGON_TYPE LogonType, [Optional][In][MarshalAs(UnmanagedType.Struct)] object sddl);
    }

    /// <summary>
    /// Descriptive data shown for a task, not used for scheduling.
    /// </summary>
    [Guid("416D8B73-CB41-4EA1-805C-9BE9A5AC4A74")]
    [TypeIdentifier]
    [ComImport]
    public interface IRegistrationInfo
    {

        [DispId(1)]
        string Description
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
            [DispId(1)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [DispId(2)]
        string Author
        {
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }
    }

    /// <summary>
    /// Declares only Count and Create.
    /// </summary>
    [DefaultMember("Item")]
    [Guid("02820E19-7B98-4ED2-B2E8-FDCCCEFF619B")]
    [ComImport]
    [TypeIdentifier]
    public interface IActionCollection : IEnumerable
    {

        [DispId(1)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }

        /// <summary>
        /// Adds a new action of the given type to the collection and returns it; for an executable
        /// action the result is cast to IExecAction to set Path and Arguments.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IAction Create([In]_TASK_ACTION_TYPE Type);
    }

    /// <summary>
    /// Reached by casting a trigger created as a daily trigger.
    /// </summary>
    [Guid("126C5CD8-B288-41D5-8DBF-E491446ADC5C")]
    [ComImport]
    [TypeIdentifier]
    public interface IDailyTrigger : ITrigger
    {

        /// <summary>
        /// Days between runs: 1 runs every day, 2 every other day.
        /// </summary>
        [DispId(25)]
        short DaysInterval
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(25)]
            get;

            [param: In]
            [DispId(25)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }

    /// <summary>
    /// The four parts below make up a task; edits take effect only once the definition is passed to
    /// RegisterTaskDefinition.
    /// </summary>
    [Guid("F5BC8FC5-536D-4F77-B852-FBC1356FDEB6")]
    [ComImport]
    [TypeIdentifier]
    public interface ITaskDefinition
    {

        [DispId(1)]
        IRegistrationInfo RegistrationInfo
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// Triggers decide when the task starts; a trigger's repetition uses IRepetitionPattern.
        /// </summary>
        [DispId(2)]
        ITriggerCollection Triggers
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [param: MarshalAs(UnmanagedType.Interface)]
            [DispId(2)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Holds the Enabled, Hidden and Compatibility options declared in ITaskSettings.
        /// </summary>
        [DispId(7)]
        ITaskSettings Settings
        {
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(7)]
            [param: MarshalAs(UnmanagedType.Interface)]
            [param: In]
            set;
        }

        /// <summary>
        /// Actions decide what runs when a trigger fires.
        /// </summary>
        [DispId(13)]
        IActionCollection Actions
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(13)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [param: MarshalAs(UnmanagedType.Interface)]
            [param: In]
            [DispId(13)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }

    /// <summary>
    /// A task already stored by the scheduler, as returned by GetTask or RegisterTaskDefinition.
    /// </summary>
    [ComImport]
    [Guid("9C86F320-DEE3-4DD1-B972-A303F26B061E")]
    [DefaultMember("Path")]
    [TypeIdentifier]
    public interface IRegisteredTask
    {

        [DispId(1)]
        string Name
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }

        /// <summary>
        /// DispId 0 with DefaultMember makes Path the default property.
        /// </summary>
        [DispId(0)]
        string Path
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// To apply edits to this definition, it is passed back through RegisterTaskDefinition.
        /// </summary>
        [DispId(13)]
        ITaskDefinition Definition
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(13)]
            get;
        }

    }

    /// <summary>
    /// Enumerated like IRegisteredTaskCollection, yielding ITaskFolder items.
    /// </summary>
    [DefaultMember("Item")]
    [TypeIdentifier]
    [Guid("79184A66-8664-423F-97F1-637356A5D812")]
    [ComImport]
    public interface ITaskFolderCollection : IEnumerable
    {

        /// <summary>
        /// Same marshaling as the task collection: an IEnumVARIANT wrapped as IEnumerator, with
        /// new-enum id -4.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// An action that starts a program.
    /// </summary>
    [Guid("4C3D624D-FD6B-49A3-B9B7-09CB3CD3F047")]
    [ComImport]
    [TypeIdentifier]
    public interface IExecAction : IAction
    {

        /// <summary>
        /// Executable to launch.
        /// </summary>
        [DispId(10)]
        string Path
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(10)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispId(10)]
            set;
        }

        /// <summary>
        /// Command-line arguments passed to the executable at Path.
        /// </summary>
        [DispId(11)]
        string Arguments
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(11)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispId(11)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
    }

    /// <summary>
    /// Repeats a trigger's start at a fixed interval for a set time.
    /// </summary>
    [Guid("7FB9ACF1-26BE-400E-85B5-294B9C75DFD6")]
    [TypeIdentifier]
    [ComImport]
    public interface IRepetitionPattern
    {

        /// <summary>
        /// An ISO 8601 duration string; for example "PT5M" repeats every five minutes.
        /// </summary>
        [DispId(1)]
        string Interval
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [param: In]
            set;
        }

        /// <summary>
        /// Also an ISO 8601 duration; leaving it empty repeats the pattern indefinitely.
        /// </summary>
        [DispId(2)]
        string Duration
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

}
