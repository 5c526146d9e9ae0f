// Stand-in for Microsoft.SharePoint.Administration.SPJobDefinition: a timer job. Update() saves it in
// its web application's (or service's) JobDefinitions; the stand-in's timer runs it with RunNow(),
// which calls Execute with the content database id (ContentDatabase lock) or an empty id.
using System;

namespace Microsoft.SharePoint.Administration
{
    public class SPJobDefinition : SPPersistedObject
    {
        private string title;

        public SPJobDefinition()
        {
        }

        public SPJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType) : base(name, service)
        {
            Service = service;
            Server = server;
            LockType = lockType;
        }

        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType) : base(name, webApplication)
        {
            WebApplication = webApplication;
            Server = server;
            LockType = lockType;
        }

        public string Title
        {
            get { return string.IsNullOrEmpty(title) ? Name : title; }
            set { title = value; }
        }

        public override string DisplayName { get { return Title; } }
        public SPSchedule Schedule { get; set; }
        public SPWebApplication WebApplication { get; private set; }
        public SPService Service { get; private set; }
        public SPServer Server { get; private set; }
        public SPJobLockType LockType { get; private set; }
        public bool IsDisabled { get; set; }
        public DateTime LastRunTime { get; private set; }

        private SPJobDefinitionCollection Owner
        {
            get
            {
                if (WebApplication != null) return WebApplication.JobDefinitions;
                if (Service != null) return Service.JobDefinitions;
                return null;
            }
        }

        public virtual void Execute(Guid targetInstanceId)
        {
        }

        /// <summary>Runs the job at once, as the timer service would at its next occurrence.</summary>
        public void RunNow()
        {
            Guid target = LockType == SPJobLockType.ContentDatabase && WebApplication != null ? WebApplication.ContentDatabaseId : Guid.Empty;
            LastRunTime = DateTime.Now;
            Execute(target);
        }

        public override void Update()
        {
            SPJobDefinitionCollection owner = Owner;
            if (owner != null) owner.Save(this);
        }

        public override void Delete()
        {
            SPJobDefinitionCollection owner = Owner;
            if (owner != null) owner.Remove(Id);
        }

        /// <summary>The full name of the job's class.</summary>
        public string TypeName { get { return GetType().FullName; } }
    }
}
