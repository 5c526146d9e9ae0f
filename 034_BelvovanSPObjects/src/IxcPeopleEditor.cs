/*
 * Declares a people-picker control contract that is configured mostly through Set methods rather
 * than property setters. Its selection can be read or written as a comma-separated string, as
 * CPUserEntity lists, as plain strings or as an ArrayList. Status and picker-list changes reach
 * listeners through the two events, whose delegate types are declared in the same namespace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using galsaRio.Logic;

namespace Belvovan.SPObjects
{     
        public interface IxcPeopleEditor
        {

            event SetStatusDelegate SetStatus;
            event SetPickerListDelegate SetPickerList;

            void SetToolTip(string sToolTip);

            string ClientID();

            bool Enabled();
            void SetEnabled(bool enabled);

            Guid ScopeId();
            void SetScopeId(Guid id);

            void SetAllowEmpty(bool allow);

            void SetMultiSelect(bool multi);

            string CommaSeparatedAccounts();
            void SetCommaSeparatedAccounts(string accts);

            void SetShowButtons(bool show);

            void SetMaximumEntities(int max);

            void SetAllowTypeIn(bool allow);

            void AddCPEntities(List<CPUserEntity> entities, bool bypassValidation, bool allowWildCards);

            /// <summary>
            /// Both flags default to false here, while AddCPEntities requires the caller to pass
            /// them explicitly.
            /// </summary>
            List<CPUserEntity> GetCPEntities(bool bypassValidation = false, bool allowWildCards = false);

            String GetUsers(bool blnValidate);

            String GetUsers(bool blnValidate, bool normalizeClaimUsers);

            Dictionary<string, string> GetUserEmails(bool blnValidate, bool normalizeClaimUsers);

            Boolean HasMultipleMatches();

            String GetUsersIncludingWildcards();

            /// <summary>
            /// Passing a bare null to UpdateUsers will not compile, since it matches all three
            /// overloads.
            /// </summary>
            void UpdateUsers(ArrayList users);

            void UpdateUsers(List<CPUserEntity> users);

            void UpdateUsers(List<string> users);

            bool isValidated {get; set;}

            void SetValidatorEnabled(bool enabled);

            void ValidateUsers();

            void SetScopeIdByTypeGuid(string type, Guid guid);

            void Clear();
         }
}
