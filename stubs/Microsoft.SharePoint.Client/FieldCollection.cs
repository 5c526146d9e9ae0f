// Stands in for Microsoft.SharePoint.Client.FieldCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class FieldCollection : ClientObjectCollection<Field>
    {
        public Field GetByInternalNameOrTitle(string strName) { return Member(fields => fields.FirstOrDefault(f => string.Equals((string)ServerValues.Read(f, "InternalName"), strName, StringComparison.OrdinalIgnoreCase)) ?? fields.FirstOrDefault(f => string.Equals((string)ServerValues.Read(f, "Title"), strName, StringComparison.OrdinalIgnoreCase)) ?? throw new ServerException("Column '" + strName + "' does not exist.")); }
        public Field GetByTitle(string title) { return Member(fields => fields.FirstOrDefault(f => string.Equals((string)ServerValues.Read(f, "Title"), title, StringComparison.OrdinalIgnoreCase)) ?? throw new ServerException("Column '" + title + "' does not exist.")); }
        public Field GetById(Guid id) { return Member(fields => fields.FirstOrDefault(f => Equals(ServerValues.Read(f, "Id"), id)) ?? throw new ServerException("Column does not exist.")); }
        /// <summary>
        /// addToDefaultView is ignored in this stub; the library also adds the new column to the
        /// list's default view when it is true.
        /// </summary>
        public Field AddFieldAsXml(string schemaXml, bool addToDefaultView, AddFieldOptions options)
        {
            Field field = Create<Field>(Context, null);
            Queue(delegate
            {
                field.Bind(FarmFields.AddAsXml((Microsoft.SharePoint.SPFieldCollection)Server, schemaXml, options));
            });
            Added(field);
            return field;
        }
        public Field AddFieldAsXml(string schemaXml, bool addToDefaultView, Microsoft.SharePoint.SPAddFieldOptions options)
        {
            return AddFieldAsXml(schemaXml, addToDefaultView, (AddFieldOptions)(int)options);
        }
        public Field Add(Field field)
        {
            Queue(() => ServerValues.Invoke(Server, "Add", field.Server));
            Added(field);
            return field;
        }
    }
}
