// Stand-in for Microsoft.SharePoint.SPBuiltInFieldId: the fixed ids of the built-in list columns;
// a column created under one of these internal names carries the id (see SPField).
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public static class SPBuiltInFieldId
    {
        public static readonly Guid AssignedTo = new Guid("b94b2d96-98e2-474b-8366-1ddc97a534a2");
        public static readonly Guid Author = new Guid("46fd4fe4-7d75-48f0-aefe-eb3daff46857");
        public static readonly Guid CheckoutUser = new Guid("4e78cbdc-3e49-4e06-9530-c74647e9b6bb");
        public static readonly Guid ContentType = new Guid("c283bccd-c1f7-4679-8b6f-16cf12dab47a");
        public static readonly Guid Created = new Guid("e3c99d8c-651e-4a24-8920-66477c8697c8");
        public static readonly Guid Created_x0020_By = new Guid("6359b231-3982-4370-9809-5dc0571b91eb");
        public static readonly Guid FileRef = new Guid("94f89715-e097-4e8b-ba79-ea02aa8b7adb");
        public static readonly Guid Modified_x0020_By = new Guid("ea1102d0-a8e3-4552-9c9a-779eeca19ddd");
        public static readonly Guid Notes = new Guid("49595f5c-df39-4045-b2ed-49fc2aa5cc3b");
        public static readonly Guid TaskStatus = new Guid("390d993f-af8f-4057-b40d-692686786671");
        public static readonly Guid Title = new Guid("ed8b8558-26d2-4dad-882e-d1db879da583");
        public static readonly Guid WorkflowName = new Guid("3855cf89-c87a-42c1-bb24-02ac697466ff");

        private static readonly Dictionary<string, Guid> byName = new Dictionary<string, Guid>
        {
            { "AssignedTo", AssignedTo },
            { "Author", Author },
            { "CheckoutUser", CheckoutUser },
            { "ContentType", ContentType },
            { "Created", Created },
            { "Created_x0020_By", Created_x0020_By },
            { "FileRef", FileRef },
            { "Modified_x0020_By", Modified_x0020_By },
            { "Notes", Notes },
            { "Status", TaskStatus },
            { "Title", Title },
            { "WorkflowName", WorkflowName },
        };

        internal static Guid IdOf(string internalName)
        {
            Guid id;
            return internalName != null && byName.TryGetValue(internalName, out id) ? id : Guid.NewGuid();
        }

        /// <summary>The internal name of the built-in column with this id, or null.</summary>
        internal static string NameOf(Guid id)
        {
            foreach (KeyValuePair<string, Guid> e in byName)
                if (e.Value == id) return e.Key;
            return null;
        }
    }
}
