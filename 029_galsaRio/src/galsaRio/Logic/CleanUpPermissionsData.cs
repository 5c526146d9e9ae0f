/*
 * Holds a two-level string-keyed map whose inner values are integer lists, and reports one error
 * when the outer map is empty.
 */
using System;
using System.Collections.Generic;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;

namespace galsaRio.Logic
{
    [Serializable]
    public class CleanUpPermissionsData : ActionDataHolder, IValidatedModel
    {
        public SerializableDictionary<string, SerializableDictionary<string, List<int>>> UserToGroupPerms = new SerializableDictionary<string, SerializableDictionary<string, List<int>>>();

        public CleanUpPermissionsData()
        {
            UserToGroupPerms = new SerializableDictionary<string, SerializableDictionary<string, List<int>>>();
        }

        public List<string> Validate()
        {
            List<string> errors = new List<string>();
            // Only the outer count is checked, so an entry whose inner map is empty still passes.
            if (UserToGroupPerms.Count == 0)
                errors.Add(xcAdminResources.MustSelect);
            return errors;
        }
    }
}
