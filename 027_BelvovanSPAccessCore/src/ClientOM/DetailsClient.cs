/*
 * Answers permission questions about webs and lists through either the server object model or the
 * client object model, chosen by SPAccessC.isClientOM. It also converts between server and client
 * permission and role enums by matching member names. Client-side checks send their query with
 * ExecuteQuery before they read any result.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.ClientOM
{
    public class DetailsClient
    {
        public static bool DoesUserHavePermission (IxcCPWeb web, SPBasePermissions perm)
        {
            if (!SPAccessC.isClientOM)
            {
                // Server mode checks the permission directly on the underlying SPWeb without
                // converting it.
                return ((CPWeb)web).GetWeb().DoesUserHavePermissions(perm);
            }
            CPWebClient webc = web as CPWebClient;
            PermissionKind perms = GetPermKind(perm);
            return DoesUserHavePermission(webc, perms);
        }

        public static PermissionKind GetPermKind(SPBasePermissions perm)
        {
            // Converts by member name, so Enum.Parse throws an ArgumentException if the name has
            // no match in PermissionKind.
            return (PermissionKind)Enum.Parse(typeof(PermissionKind), perm.ToString());
        }
        public static SPRoleType GetSPRoleType(RoleType roleType)
        {
            return (SPRoleType)Enum.Parse(typeof(SPRoleType), roleType.ToString());
        }
        public static RoleType GetRoleType(SPRoleType roleType)
        {
            return (RoleType)Enum.Parse(typeof(RoleType), roleType.ToString());
        }

        public static bool DoesUserHavePermission(CPWebClient webc, PermissionKind permission)
        {
            BasePermissions basePerms = new BasePermissions();
            basePerms.Set(permission);
            ClientResult<bool> result = webc.GetWeb().DoesUserHavePermissions(basePerms);
            // The ClientResult has no value until ExecuteQuery runs the batched request.
            webc.GetContext().ExecuteQuery();
            return result.Value;
        }

        public static bool DoesUserHavePermission(IxcCPList list, SPBasePermissions perm)
        {
            CPListClient client=list as CPListClient;
			PermissionKind basePerms = GetPermKind(perm);
			List cplist=client.GetList();
			// Loads the permissions only when they are missing, which avoids an extra round trip
			// to the server.
			if(!cplist.IsObjectPropertyInstantiated("EffectiveBasePermissions")){
				ClientContext ctx=client.GetContext();
				ctx.Load(cplist, listie=> listie.EffectiveBasePermissions);
				ctx.ExecuteQuery();
			}
			return cplist.EffectiveBasePermissions.Has(basePerms);
        }

       public static bool CheckListSecurity(Microsoft.SharePoint.Client.List host, 
					bool isUserSCAdmin, galsaRio.Logic.CPUserValues oUser, 
					string sCurrentUser, bool isReport)
    	{
	    	// Returns true at once for inherited permissions, SC admins, or users who need no list
	    	// checking, provided the report override does not apply.
	    	bool needToCheckSecurity=(host.HasUniqueRoleAssignments == false || 
				 isUserSCAdmin == true ||
				 ( (isReport == false || oUser.isRSOverrideWithPermChecked == false) &&
				   oUser.NeedsListsChecking() == false ));
	    	if(!needToCheckSecurity){//Host weben baki permleri kontrol et
		    	// Otherwise it tests the configured permission, or only ViewPages under the AS
		    	// override. EffectiveBasePermissions must already be loaded on the host.
		    	SPBasePermissions basePerms= SPAccessC.GetCPUserPermission();
		    	if(oUser.isASOverrideWithPermChecked)
				basePerms=SPBasePermissions.ViewPages;
		    	PermissionKind cpPerms=GetPermKind(basePerms);
		    	needToCheckSecurity=host.EffectiveBasePermissions.Has(cpPerms);
		}
		return needToCheckSecurity;
	}


        public static SPBasePermissions GetSPBasePermissions (BasePermissions basePerm)
        {
            SPBasePermissions allPerms = SPBasePermissions.EmptyMask;
            // For example, a mask with ViewListItems and AddListItems gives back ViewListItems |
            // AddListItems. A mask with no matching permissions gives EmptyMask.
            foreach (PermissionKind perm in Enum.GetValues(typeof(PermissionKind)))
            {
                if (basePerm.Has(perm))
                {
                    allPerms |= (SPBasePermissions) Enum.Parse(typeof(SPBasePermissions), perm.ToString());
                }
            }
            return allPerms;
        }
    }
}
