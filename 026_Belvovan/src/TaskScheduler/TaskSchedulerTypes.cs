// Interop declarations of the Task Scheduler 2.0 type library (taskschd.dll, "TaskScheduler 1.0 Type
// Library"), as the type library importer writes them: the coclass, the trigger and action interfaces
// and the enumerations used with ITaskService and ITaskFolder. Only the members the code calls.
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    /// <summary>
    /// Because of CoClass, code can write new TaskScheduler() to create a TaskSchedulerClass and
    /// receive this ITaskService view of it.
    /// </summary>
    [Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85")]
    [ComImport]
    [CoClass(typeof(TaskSchedulerClass))]
    public interface TaskScheduler : ITaskService
    {
    }

    /// <summary>
    /// ComImport and FCanCreate let the runtime create the COM object from this GUID. Every member
    /// is an extern whose body is the runtime's COM call, not C# code.
    /// </summary>
    [Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD")]
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class TaskSchedulerClass : ITaskService, TaskScheduler
    {
        /// <summary>
        /// Takes a folder path as a BSTR and returns that folder of registered tasks.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1)]
        public virtual extern ITaskFolder GetFolder([In][MarshalAs(UnmanagedType.BStr)] string Path);

        /// <summary>
        /// Returns a new, empty task definition; flags is passed through unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(3)]
        public virtual extern ITaskDefinition NewTask([In]uint flags);

        /// <summary>
        /// Connect has to come before GetFolder and NewTask. All four arguments are optional
        /// VARIANTs; leaving them out uses the local computer and the current user.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(4)]
        public virtual extern void Connect([Optional][MarshalAs(UnmanagedType.Struct)][In] object serverName, [Optional][MarshalAs(UnmanagedType.Struct)][In] object user, [Optional][MarshalAs(UnmanagedType.Struct)][In] object domain, [Optional][MarshalAs(UnmanagedType.Struct)][In] object password);

        /// <summary>
        /// Connected has a getter only and reports whether Connect has succeeded.
        /// </summary>
        [DispId(5)]
        public virtual extern bool Connected
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(5)]
            get;
        }

        /// <summary>
        /// TargetServer names the computer the service is connected to, returned as a BSTR.
        /// </summary>
        [DispId(0)]
        public virtual extern string TargetServer
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

    /// <summary>
    /// TypeIdentifier lets this local declaration stand for the type library's interface with the
    /// same GUID, so no separate interop assembly is needed at run time.
    /// </summary>
    [Guid("09941815-EA89-4B5B-89E0-2A773801FAC3")]
    [ComImport]
    [TypeIdentifier]
    public interface ITrigger
    {

        /// <summary>
        /// Type is read-only, because the kind of trigger is fixed when ITriggerCollection.Create
        /// makes it.
        /// </summary>
        [DispId(1)]
        _TASK_TRIGGER_TYPE2 Type
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }

        /// <summary>
        /// The repetition pattern can be read, or replaced as a whole.
        /// </summary>
        [DispId(3)]
        IRepetitionPattern Repetition
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// Date and time the trigger is activated, as yyyy-MM-ddTHH:mm:ss with an optional offset.
        /// </summary>
        [DispId(5)]
        string StartBoundary
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// EndBoundary takes the same date and time text form as StartBoundary.
        /// </summary>
        [DispId(6)]
        string EndBoundary
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// A trigger can be kept but switched off by setting Enabled to false.
        /// </summary>
        [DispId(7)]
        bool Enabled
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(7)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(7)]
            [param: In]
            set;
        }
    }

    /// <summary>
    /// COM collection: Item and Remove take 1-based indexes.
    /// </summary>
    [Guid("85DF5081-1B24-4F32-878A-D9D14DF4CB77")]
    [ComImport]
    [TypeIdentifier]
    public interface ITriggerCollection : IEnumerable
    {

        /// <summary>
        /// Because indexes are 1-based, valid indexes run from 1 to Count, so the last trigger is
        /// this[Count].
        /// </summary>
        [DispId(1)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }

        [DispId(0)]
        ITrigger this[[In] int index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The custom marshaler turns the COM enumerator into an IEnumerator, so foreach works on
        /// the collection and yields objects that can be cast to ITrigger.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        new IEnumerator GetEnumerator();

        /// <summary>
        /// Adds a trigger of the given kind to the collection and returns it. A trigger made with
        /// TASK_TRIGGER_WEEKLY can be cast to IWeeklyTrigger.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        ITrigger Create([In] _TASK_TRIGGER_TYPE2 Type);

        /// <summary>
        /// The 1-based index is passed as a VARIANT, so it is boxed as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void Remove([In][MarshalAs(UnmanagedType.Struct)] object index);
    }

    [Guid("5038FC98-82FF-436D-8728-A512A57C9DC1")]
    [ComImport]
    [TypeIdentifier]
    public interface IWeeklyTrigger : ITrigger
    {

        /// <summary>
        /// Bit mask of the days: 1 is Sunday, 2 Monday, up to 64 for Saturday.
        /// </summary>
        [DispId(25)]
        short DaysOfWeek
        {
            // Days add up as bits: Monday and Friday give 2 + 32 = 34.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(25)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(25)]
            [param: In]
            set;
        }

        /// <summary>
        /// The number of weeks between runs: 1 runs every week, 2 every other week.
        /// </summary>
        [DispId(26)]
        short WeeksInterval
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(26)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(26)]
            [param: In]
            set;
        }
    }

    /// <summary>
    /// Declared with no members, so it can only be passed on or cast.
    /// </summary>
    [Guid("BAE54997-48B1-4CBE-9965-D6BE263EBEA4")]
    [ComImport]
    [TypeIdentifier]
    public interface IAction
    {
    }

    /// <summary>
    /// Trigger kinds that ITriggerCollection.Create accepts; no member has the value 10.
    /// </summary>
    public enum _TASK_TRIGGER_TYPE2
    {
        TASK_TRIGGER_EVENT = 0,
        TASK_TRIGGER_TIME = 1,
        TASK_TRIGGER_DAILY = 2,
        TASK_TRIGGER_WEEKLY = 3,
        TASK_TRIGGER_MONTHLY = 4,
        TASK_TRIGGER_MONTHLYDOW = 5,
        TASK_TRIGGER_IDLE = 6,
        TASK_TRIGGER_REGISTRATION = 7,
        TASK_TRIGGER_BOOT = 8,
        TASK_TRIGGER_LOGON = 9,
        TASK_TRIGGER_SESSION_STATE_CHANGE = 11
    }

    /// <summary>
    /// Action kinds; values 1 to 4 have no member.
    /// </summary>
    public enum _TASK_ACTION_TYPE
    {
        TASK_ACTION_EXEC = 0,
        TASK_ACTION_COM_HANDLER = 5,
        TASK_ACTION_SEND_EMAIL = 6,
        TASK_ACTION_SHOW_MESSAGE = 7
    }

    /// <summary>
    /// How a registered task logs on when it runs.
    /// </summary>
    public enum _TASK_LOGON_TYPE
    {
        TASK_LOGON_NONE = 0,
        TASK_LOGON_PASSWORD = 1,
        TASK_LOGON_S4U = 2,
        TASK_LOGON_INTERACTIVE_TOKEN = 3,
        TASK_LOGON_GROUP = 4,
        TASK_LOGON_SERVICE_ACCOUNT = 5,
        TASK_LOGON_INTERACTIVE_TOKEN_OR_PASSWORD = 6
    }

    /// <summary>
    /// Compatibility levels, numbered 0 to 3 in the order declared.
    /// </summary>
    public enum _TASK_COMPATIBILITY
    {
        TASK_COMPATIBILITY_AT = 0,
        TASK_COMPATIBILITY_V1 = 1,
        TASK_COMPATIBILITY_V2 = 2,
        TASK_COMPATIBILITY_V2_1 = 3
    }

    /// <summary>
    /// Flags combine bitwise: TASK_CREATE_OR_UPDATE is TASK_CREATE plus TASK_UPDATE, 2 + 4 = 6, and
    /// adding TASK_DISABLE gives 6 + 8 = 14.
    /// </summary>
    public enum _TASK_CREATION
    {
        TASK_VALIDATE_ONLY = 1,
        TASK_CREATE = 2,
        TASK_UPDATE = 4,
        TASK_CREATE_OR_UPDATE = 6,
        TASK_DISABLE = 8,
        TASK_DONT_ADD_PRINCIPAL_ACE = 16,
        TASK_IGNORE_REGISTRATION_TRIGGERS = 32
    }

    /// <summary>
    /// TASK_ENUM_HIDDEN is the only flag; passing 0 sets none.
    /// </summary>
    public enum _TASK_ENUM_FLAGS
    {
        TASK_ENUM_HIDDEN = 1
    }
}
