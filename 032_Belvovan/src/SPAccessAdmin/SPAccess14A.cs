/*
 * Reads the entities of a SharePoint people-picker control, which arrives through the
 * IxcPeopleEditor interface. HasMultipleMatches uses them to detect ambiguous entries, and
 * GetUsersFromPeopleEditorControl uses them to build a semicolon-separated account list. Both
 * methods first cast the argument to PeopleEditor and return early if the cast fails. They then
 * wait briefly for the control to populate Entities from its typed text before reading them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Web;
using Belvovan.CPCommon;
using Microsoft.SharePoint.Administration;

namespace Belvovan.SPAccessAdmin
{
    public class SPAccess14A
    {
        static public bool HasMultipleMatches(Belvovan.SPObjects.IxcPeopleEditor pplEdI)
        {
            PeopleEditor ppl = pplEdI as PeopleEditor;

            if (ppl == null)
                return false;

            // Polls at most 10 times at 200 ms, about 2 seconds in total, and stops as soon as
            // entities appear or the typed text is empty.
            for (int i = 0; ppl.CommaSeparatedAccounts != "" && ppl.Entities.Count == 0 && i < 10; i++)
                System.Threading.Thread.Sleep(200);

            var entityMultipleMatches = ppl.Entities.Cast<PickerEntity>().Where(ent => ent.MultipleMatches.Count > 0);
            var entityWithWildCard = ppl.Entities.Cast<PickerEntity>().Where(ent => ent.Key.Contains("*"));

            bool bHasInvalidMultipleMatches = false;
            // Without any multiple-match entity the result is false. With multiple matches but no
            // wildcard entity it is true. Otherwise it is true only when some multiple-match
            // entity is not covered by a wildcard entity, so typing "jo*" that matches two people
            // alone yields false.
            if (entityMultipleMatches != null && entityMultipleMatches.Count() > 0)
            {
                if (entityWithWildCard != null && entityWithWildCard.Count() > 0)
                {
                    // Removes the multiple-match entities whose lowercased Key also occurs among
                    // the wildcard entities, so a case difference in keys does not count as a new
                    // ambiguity.
                    var entityResults = entityMultipleMatches.Except(entityWithWildCard, ent => ent.Key.ToLower());
                    if (entityResults != null && entityResults.Count() > 0)
                    {
                        bHasInvalidMultipleMatches = true;
                    }
                    else
                    {
                        bHasInvalidMultipleMatches = false;
                    }
                }
                else
                {
                    bHasInvalidMultipleMatches = true;
                }
            }
            else
            {
                bHasInvalidMultipleMatches = false;
            }

            return bHasInvalidMultipleMatches;
        }
        /// <summary>
        /// sUsers is only written when at least one value is collected, so the caller's previous
        /// value survives an empty or unresolved picker.
        /// </summary>
        static public void GetUsersFromPeopleEditorControl(IxcPeopleEditor pplEdI, ref string sUsers, bool blnValidate)
        {
            PeopleEditor ppl = pplEdI as PeopleEditor;
            
            if(ppl == null)
                return;

            List<string> mbox = new List<string>(50);
            for (int i = 0; ppl.CommaSeparatedAccounts != "" && ppl.Entities.Count == 0 && i < 10; i++)
                System.Threading.Thread.Sleep(200);

            foreach (PickerEntity ent in ppl.Entities)
            {
                // A non-null Claim on the validated entity sends it down the claims path, and the
                // original entity is used in the else branch.
                var newEnt = ppl.ValidateEntity(ent);
                if (newEnt.Claim != null)
                {
                    try
                    {
                        // Security groups are added by their display text, and other claims are
                        // reduced to a normalized account name from the claim key. Any exception
                        // here skips just this entity.
                        if(!string.IsNullOrEmpty(newEnt.EntityType) && newEnt.EntityType.ToLower() == "secgroup"){
                            mbox.Add(newEnt.DisplayText);
                        }
                        else
                        {
                            var userAccount = Belvovan.SPAccessCore.CoreSPCompatible.GetNormalizedNameFromClaim((SPWeb)null, newEnt.Key);
                            if (!string.IsNullOrEmpty(userAccount))
                            {
                                mbox.Add(userAccount);
                            }
                        }
                    }
                    catch (Exception) { }
                }
                else
                {
                    // Without validation every key is accepted. With validation only resolved
                    // entities are added by key, and an unresolved entry is kept by display text
                    // only when it contains a '*' wildcard.
                    if ((blnValidate && ent.IsResolved) || !blnValidate)
                        mbox.Add(ent.Key);
                    else
                    {
                        if (ent.DisplayText.IndexOf('*') >= 0)
                            mbox.Add(ent.DisplayText);
                    }
                }
            }

            if (mbox != null && mbox.Count > 0)
            {
                // For example, two resolved users give "accountA;accountB", with no trailing
                // separator.
                sUsers = String.Join(";", mbox.ToArray());
            }
        }
    }
}
