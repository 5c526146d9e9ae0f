/*
 * Holds the data for one linked group: its id, its master group's id, its GroupData and a list of
 * child tree nodes. Each value is read and written through a property, with no checks.
 */
using System.Collections.Generic;

using galsaRio.Logic;
using System.Web;
using Microsoft.Win32;

namespace xcAdmin
{
	public class LinkedMasterMemberGroups
	{

		private string _GroupId;
		private string _MasterGroupId;
        /// <summary>
        /// The parameterless constructor keeps these two empty objects and leaves both ids null.
        /// The four-argument constructor replaces all four fields with the references passed in,
        /// which may be null.
        /// </summary>
        private GroupData _GroupDataProperties = new GroupData();
        private List<PTTreeNode> _ChildGroupDataProperties = new List<PTTreeNode>();

       
        public LinkedMasterMemberGroups()
		{
		}
        /// <summary>
        /// Stores the given GroupData and child list as they are, so a caller that later changes
        /// those objects also changes what this instance returns.
        /// </summary>
        public LinkedMasterMemberGroups(string groupid, string mastergroupid, GroupData groupproperties, List<PTTreeNode> childgroups)
		{
			this._GroupId = groupid;
			this._MasterGroupId = mastergroupid;
			this._GroupDataProperties = groupproperties;
			this._ChildGroupDataProperties = childgroups;
		}



		public string GroupId
		{
			get
			{
				return this._GroupId;
			}
			set
			{
				_GroupId = value;
			}
		}
		public string MasterGroupId
		{
			get
			{
				return this._MasterGroupId;
			}
			set
			{
				_MasterGroupId = value;
			}
        }

        public GroupData GroupDataProperties
        {
            get
            {
                return this._GroupDataProperties;
            }
            set
            {
                _GroupDataProperties = value;
            }

        }

        public List<PTTreeNode> ChildGroupDataProperties
        {
            get
            {
                return this._ChildGroupDataProperties;
            }
            set
            {
                _ChildGroupDataProperties = value;
            }

        }
       
	}
}
