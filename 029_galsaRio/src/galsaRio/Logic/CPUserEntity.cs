/*
 * Holds one user or group entry (login, e-mail, display name, principal type, description, entity
 * type and a resolved flag) that can be filled from XML.
 */
using System;

namespace galsaRio.Logic
{
    [Serializable]
    public class CPUserEntity : XMLDeserializable
    {
        public string Login;
        public string Email;
        public string DisplayName;
        public string PrincipalType;
        public string Description;
        public bool IsResolved;
        public string EntityType;

        public CPUserEntity() { }

        /// <summary>
        /// Fills every field from the element of the same name through CoreCommon, reading
        /// IsResolved as a boolean.
        /// </summary>
        public void DeserializeFromXML(System.Xml.XmlNode doc)
        {
            Login = CoreCommon.GetDMString(doc, "Login");
            Email = CoreCommon.GetDMString(doc, "Email");
            DisplayName = CoreCommon.GetDMString(doc, "DisplayName");
            PrincipalType = CoreCommon.GetDMString(doc, "PrincipalType");
            Description = CoreCommon.GetDMString(doc, "Description");
            IsResolved = CoreCommon.GetDMBool(doc, "IsResolved");
            EntityType = CoreCommon.GetDMString(doc, "EntityType");
        }
    }
}
