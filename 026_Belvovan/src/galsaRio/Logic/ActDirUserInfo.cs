/*
 * Holds one directory user's name, account name and email, and collects group names one at a time
 * into a unique list that is returned as a sorted, comma-separated string.
 */
using System.Collections.Generic;
using System.Text;

namespace galsaRio.Logic
{
    public class ActDirUserInfo
    {
        public string Name;
        public string AccountName;
        public string EmailAddr;
        public StringBuilder GroupHierarchy;
        List<string> GroupList;
        public ActDirUserInfo(string aName, string aAccountName, string aEmailAddr)
        {
            Name = aName;
            AccountName = aAccountName;
            EmailAddr = aEmailAddr;
            GroupList = new List<string>();
        }

        public void AddGroupName(string GroupName)
        {
            if (!string.IsNullOrEmpty(GroupName))
            {
                string GName = GroupName.Trim();
                // The name is trimmed before this exact-match check, so " Admins" and "Admins" are
                // stored once.
                if (GroupList.IndexOf(GName) < 0)
                {
                    GroupList.Add(GName);
                }
            }
        }

        public string GetContainerGroups()
        {
            StringBuilder CG = new StringBuilder();
            // This sorts the stored list in place, so {"b","a"} yields "a, b".
            GroupList.Sort();

            foreach (string i in GroupList)
            {
                if (CG.Length > 0)
                    CG.Append(", ");
                CG.Append(i);
            }
            return CG.ToString();
        }
    }
}
