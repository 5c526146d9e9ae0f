/*
 * Checks that a requested permission level is one of the levels reported for an object. The
 * constructor loads the allowed names once through the permissions report, and Validate compares
 * against them without regard to case. Scope and URL are not checked here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using galsaRio.Reports;
using galsaRio.Logic;
using Belvovan.CommonCore;

namespace galsaRio.Validation
{
	public class PermissionTypeValidator : ActionsServiceValidator
	{
		private string _permissionsLevel = string.Empty;
		private List<string> _validPermissionLevels = null;
        private Guid _objectGuid;

		public PermissionTypeValidator(string url, string permissionsLevel, galsaRio.Logic.SPHierarchyLevel type, Guid objectGuid) : base(type, url)
		{
			_permissionsLevel = permissionsLevel;
            _objectGuid = objectGuid;
			_validPermissionLevels = new List<string>();
            // Queries the report for this object's GUID and level name; the first column of each
            // row holds a permission-level name.
            System.Data.DataSet ds = galsaRio.Reports.ReportsCommon.PopulatePermissions(string.Empty, _objectGuid.ToString(), SPHierarchyLevel.ToString(), null, true, false, null, false);
			// Starts at row index 1, so the row at index 0 is not added.
			for (int i = 1; i < ds.Tables[0].Rows.Count; i++)
			{
				// Names are stored upper-cased, so Validate can match without regard to case.
				_validPermissionLevels.Add(ds.Tables[0].Rows[i][0].ToString().ToUpper());
			}
		}

		/// <summary>
		/// Throws ArgumentException when the level is not allowed, and the message ends with every
		/// allowed name.
		/// </summary>
		public override bool Validate()
		{
			bool validated = true;

			// A null permission level throws NullReferenceException here.
			if (!_validPermissionLevels.Contains(_permissionsLevel.ToUpper()))
			{
				ErrorMessage = string.Format("{0} " + xcAdminResources.AtleastOnePermissionLevel, ErrorMessage);
				// With the allowed names READ and EDIT, this loop appends " READ" and then ",
				// EDIT" to the message.
				for (int i = 0; i < _validPermissionLevels.Count; i++)
				{
					if (i > 0)
					{
						ErrorMessage = string.Format("{0}, {1}", ErrorMessage,_validPermissionLevels[i]);
					}
					else
					{
						ErrorMessage = string.Format("{0} {1}", ErrorMessage, _validPermissionLevels[i]);
					}
				}
				validated = false;
			}
			if (!validated)
			{
				throw new System.ArgumentException(ErrorMessage);
			}
			return validated;
		}
	}
}
