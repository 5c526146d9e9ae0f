using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using Belvovan;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Operations.Analysis;
using Belvovan.Core.Logic.Selection;
using Belvovan.Datalayer;
using Belvovan.SPAccessCore;
using galsaRio.Logic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebPartPages;
using galsaRio.Reports;

namespace Belvovan.Core.Logic.Operations.Analysis
{
	/// <summary>
	/// One instance carries the scope and caller context for its report calls; the public fields
	/// below are read by the shared traversal call and by the delegated operations, so they must
	/// hold their final values before a report method runs.
	/// </summary>
	public class ReportManager
	{
		/// <summary>
		/// Holds whatever the last isReport call fetched from xcCache for its task id, or null when
		/// no task id was given or nothing was cached. Traverse and GetListExtremesData pass it on,
		/// so its value depends on which methods ran earlier on this instance.
		/// </summary>
		private UsrMgrData UMData;

		/// <summary>
		/// The tree nodes that scope the reports. Traversals and delegated operations receive it as
		/// is; GetReportSelection replaces a null or empty list with a single farm node, and that
		/// node then scopes later calls on the same instance.
		/// </summary>
		public List<PTTreeNode> selection = new List<PTTreeNode>();

		/// <summary>
		/// Passed to every traversal and to the delegated operations; GetWorkflowAnalysis and
		/// GetListPropertiesReport pass false instead when they drill through to a single web or
		/// list.
		/// </summary>
		public bool isFromScheduler;

		/// <summary>
		/// Report user handed to traversals and operations; GetCurrentRptUser returns it unchanged
		/// whatever session id it is given.
		/// </summary>
		public string sCurrentUser = "";

		/// <summary>
		/// Sent with each traversal; NormalizeUserRights also uses it to find the cached
		/// "CalculatedTotals" dictionary that fills the permitted-users table.
		/// </summary>
		public string TaskID = "";

		/// <summary>
		/// Stores the four values; the selection list is kept by reference, so later changes the
		/// caller makes to it, and GetReportSelection's farm-node fill, are seen on both sides.
		/// </summary>
		public ReportManager(List<PTTreeNode> aselection, bool aisFromScheduler, string aTaskID, string asCurrentUser)
		{
			selection = aselection;
			isFromScheduler = aisFromScheduler;
			TaskID = aTaskID;
			sCurrentUser = asCurrentUser;
		}

		/// <summary>
		/// Compares two permission snapshots and returns the newer one annotated with what changed.
		/// ChangesFrom is always loaded as a stored backup; ChangesTo is either a backup id or "0",
		/// the value GetBackupsTo gives its Now row, which reads the web's current permissions
		/// live. Both sides pass through NormalizeUserRights, so each ends up as an xcUserRights
		/// table with an empty xcADTable beside it. HasErrors is always reported as false.
		/// </summary>
		public DataSet GetUserRightsChanges(string sUsers, string taskid, string SessionId, string SiteGuid, string WebGuid, string ChangesFrom, string ChangesTo, bool ChangesOnly, bool isUniqueOnly, bool IncludeImplicit, string limitPermission, string CustomPermissionLevels, out bool HasErrors)
		{
			GetCaller(SessionId);
			DataSet fromDataSet = GetPermissionsBackupById(ChangesFrom);
			bool includeADTable = false;
			NormalizeUserRights(fromDataSet, sUsers, includeADTable, false);
			DataSet toDataSet;
			// Zero selects a live read of the web's permissions instead of a stored backup.
			if (ChangesTo == "0")
			{
				toDataSet = GetPermissionsImpersonatingBackup(SiteGuid, WebGuid);
			}
			else
			{
				toDataSet = GetPermissionsBackupById(ChangesTo);
			}
			NormalizeUserRights(toDataSet, sUsers, includeADTable, false);
			// Both tables need the CHANGED column before the diff because ComparePermissionRows
			// sets it on rows of each: on every to-row, and on each from-row that has no match and
			// is then imported into the to-table.
			toDataSet.Tables["xcUserRights"].Columns.Add("CHANGED", typeof(bool));
			fromDataSet.Tables["xcUserRights"].Columns.Add("CHANGED", typeof(bool));
			// Afterwards the to-table holds every to-row annotated with markers, plus the removed
			// from-rows, minus rows left with no rights; the filters below trim that set further.
			ReflectUserRightsChanges(fromDataSet.Tables["xcUserRights"], toDataSet.Tables["xcUserRights"]);
			LoggingUtil.WriteTrace(TraceLevel.Verbose, "Apply Filter", galsaRio.Logic.Traverse.TraverseTimingSwitch);
			// Filters run on the to-table only; the from-DataSet is not returned.
			ApplyFilters(toDataSet.Tables["xcUserRights"], ChangesOnly, sUsers, limitPermission, CustomPermissionLevels);
			HasErrors = false;
			return toDataSet;
		}

		/// <summary>
		/// Reads the current permissions of one web with the BACKUPPERMISSIONS operation and the
		/// attribute and auxiliary sets PermissionBackupOperation defines, so the live read goes
		/// through the same operation a permission backup uses. The web node is looked up by web
		/// and site guid, and a fresh GUID is used as the task id for this one-off traversal.
		/// </summary>
		private DataSet GetPermissionsImpersonatingBackup(string siteGuid, string webGuid)
		{
			DataTable dataTable = null;
			PTTreeNode nodeFromObject = SelectionCommon.GetNodeFromObject("WEB", webGuid, siteGuid);
			if (nodeFromObject != null)
			{
				string taskId = Guid.NewGuid().ToString();
				string userName = SPAccess.GetUserName();
				SPLevel level = SPLevel.LIST;
				Traverse traverse = PermissionBackupOperation.GetTraverse(taskId, userName, HttpContext.Current);
				List<PTTreeNode> list = new List<PTTreeNode>();
				list.Add(nodeFromObject);
				traverse.selection = list;
				try
				{
					// Rows whose USER is the "(This group has no members)" placeholder are deleted
					// right after the traversal, the same filter GetPermissionsBackupById applies,
					// so both sides of a comparison drop them. ToList gathers the matches before
					// any Delete, so the row collection is not changed while it is being
					// enumerated.
					dataTable = traverse.TraverseFarmbyTypeGuid(level, "BACKUPPERMISSIONS", PermissionBackupOperation.Attributes, PermissionBackupOperation.Axulliary, siteGuid, "SITE");
					(from r in dataTable.AsEnumerable()
						where (string)r["USER"] == "(This group has no members)"
						select r).ToList().ForEach(delegate(DataRow x)
					{
						x.Delete();
					});
				}
				catch (Exception e)
				{
					// A traversal failure is only logged; the method still goes on to dispose the
					// traversal and build its result.
					LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				}
				// Reached whether or not the traversal threw, because the catch above handles
				// every exception.
				traverse?.Dispose();
			}
			return new DataSet
			{
				Tables = 
				{
					dataTable
				}
			};
		}

		/// <summary>
		/// Loads a stored backup by id and rebuilds its permissions table from the saved XML, drops
		/// the "(This group has no members)" placeholder rows exactly as the live read does, and
		/// wraps the table in a new DataSet so NormalizeUserRights can treat both sources alike.
		/// </summary>
		private DataSet GetPermissionsBackupById(string backupId)
		{
			DataTable dataTable = PermissionsCommon.ReconstructPermissionsDtFromXml(ReportsCommon.GetPermissionBackup(backupId));
			(from r in dataTable.AsEnumerable()
				where (string)r["USER"] == "(This group has no members)"
				select r).ToList().ForEach(delegate(DataRow x)
			{
				x.Delete();
			});
			return new DataSet
			{
				Tables = 
				{
					dataTable
				}
			};
		}

		/// <summary>
		/// Trims the annotated to-table in up to four steps, each deleting rows in place: unchanged
		/// rows (when ChangesOnly), users not listed in sUsers, rows holding none of the
		/// limitPermission entries, and rows holding none of the custom levels. A row survives only
		/// if it passes every step that applies. NormalizeUserRights added the rows without
		/// AcceptChanges, so Delete removes them at once, and dtEnum, being lazy, sees only rows
		/// still present at each later query.
		/// </summary>
		private void ApplyFilters(DataTable dt, bool ChangesOnly, string sUsers, string limitPermission, string CustomPermissionLevels)
		{
			EnumerableRowCollection<DataRow> dtEnum = dt.AsEnumerable();
			List<string> fieldsToUpdate = new List<string>();
			fieldsToUpdate.Add("SITEADMIN");
			fieldsToUpdate.Add("ADMINISTRATOR");
			fieldsToUpdate.Add("CONTRIBUTOR");
			fieldsToUpdate.Add("WEBDESIGNER");
			fieldsToUpdate.Add("READER");
			fieldsToUpdate.Add("GUEST");
			fieldsToUpdate.Add("EDITOR");
			// Rows whose CHANGED flag is false go first; the "+" marks are then stripped from the
			// seven standard columns of the remaining rows, so a right held in both snapshots
			// shows as empty and only the added or deleted texts from ComparePermissions stay.
			// Example: READER "+" on both sides becomes "", while CONTRIBUTOR that went from "" to
			// "+" keeps the PermissionAdded text.
			if (ChangesOnly)
			{
				(from r in dtEnum
					where !(bool)r["CHANGED"]
					select r).ToList().ForEach(delegate(DataRow x)
				{
					x.Delete();
				});
				(from r in dtEnum
					select r).ToList().ForEach(delegate(DataRow x)
				{
					fieldsToUpdate.ForEach(delegate(string f)
					{
						x[f] = x[f].ToString().Replace("+", string.Empty);
					});
				});
			}
			if (!string.IsNullOrEmpty(sUsers))
			{
				List<string> users = sUsers.ToLower().Split(';').ToList();
				(from r in dtEnum
					where !users.Contains(((string)r["USER"]).ToLower())
					select r).ToList().ForEach(delegate(DataRow x)
				{
					x.Delete();
				});
			}
			if (!string.IsNullOrEmpty(limitPermission))
			{
				List<string> permissionList = limitPermission.Split(',').ToList();
				// Remove drops only the first exact "ANY" entry, so "ANY" alone means no
				// permission filter, while "ANY,READER" still filters on READER.
				permissionList.Remove("ANY");
				if (permissionList.Count > 0)
				{
					// A row is kept when it holds at least one listed permission; a row matching
					// several is added to the keep list more than once, which does no harm because
					// Except compares row references and yields each remaining row once.
					List<DataRow> permissionRowsToKeep = new List<DataRow>();
					permissionList.ForEach(delegate(string p)
					{
						(from r in dtEnum
							where DoesRowContainPermission(r, p)
							select r).ToList().ForEach(delegate(DataRow x)
						{
							permissionRowsToKeep.Add(x);
						});
					});
					dtEnum.Except(permissionRowsToKeep).ToList().ForEach(delegate(DataRow x)
					{
						x.Delete();
					});
				}
			}
			// Custom levels use a plain substring search in OTHER rather than the exact list match
			// of DoesRowContainPermission, so "Approve" also keeps a row whose OTHER holds
			// "Approvers" or "Approve" with a change marker appended.
			if (string.IsNullOrEmpty(CustomPermissionLevels))
			{
				return;
			}
			List<string> customLevels = CustomPermissionLevels.Split(',').ToList();
			List<DataRow> customLevelRowsToKeep = new List<DataRow>();
			customLevels.ForEach(delegate(string p)
			{
				(from r in dtEnum
					where !string.IsNullOrEmpty((string)r["OTHER"]) && ((string)r["OTHER"]).Contains(p)
					select r).ToList().ForEach(delegate(DataRow x)
				{
					customLevelRowsToKeep.Add(x);
				});
			});
			dtEnum.Except(customLevelRowsToKeep).ToList().ForEach(delegate(DataRow x)
			{
				x.Delete();
			});
		}

		/// <summary>
		/// Tests one permission name against a row. A name that is a column of the row counts as
		/// held when that column is non-empty, which includes the PermissionAdded and
		/// PermissionDeleted texts, so a right removed between snapshots still matches. A name that
		/// is not a column makes the lookup throw, and the catch then searches the OTHER list
		/// instead.
		/// </summary>
		private bool DoesRowContainPermission(DataRow dr, string permission)
		{
			bool result = false;
			try
			{
				result = !string.IsNullOrEmpty(dr[permission].ToString());
			}
			catch
			{
				// OTHER is a comma list that may carry "-[" + PermissionAdded + "]" or "-[" +
				// PermissionDeleted + "]" suffixes written by CompareCustomPermissions; both are
				// removed before an exact, case-sensitive comparison. Example: "Approve" against
				// "Approve" plus the added marker, then ",Design", becomes "Approve,Design" and
				// matches.
				string otherLevels = (string)dr["OTHER"];
				if (string.IsNullOrEmpty(otherLevels))
				{
					return false;
				}
				string deletedMarker = $"-[{xcAdminResources.PermissionDeleted}]";
				string addedMarker = $"-[{xcAdminResources.PermissionAdded}]";
				otherLevels = otherLevels.Replace(addedMarker, string.Empty);
				otherLevels = otherLevels.Replace(deletedMarker, string.Empty);
				List<string> levels = (otherLevels.Contains(",") ? otherLevels.Split(',').ToList() : new List<string>
				{
					otherLevels
				});
				result = levels.Contains(permission);
				LoggingUtil.WriteTrace(TraceLevel.Verbose, "DoesRowContainPermission. Custom Check. Permission: " + permission + ". Checking against: " + otherLevels + " Result: " + result, galsaRio.Logic.Traverse.TraverseTimingSwitch);
			}
			return result;
		}

		/// <summary>
		/// Diffs two normalised permission tables in place and leaves the result in dtTo. Rows are
		/// paired by a left outer join from dtTo to dtFrom on ten identifying fields; each pair is
		/// compared field by field, a to-row with no partner is treated as new, and a from-row that
		/// never paired is marked as removed and imported into dtTo. Rows that end up with no
		/// rights at all are then dropped.
		/// </summary>
		private void ReflectUserRightsChanges(DataTable dtFrom, DataTable dtTo)
		{
			List<string> fieldsToUpdate = new List<string>();
			fieldsToUpdate.Add("SITEADMIN");
			fieldsToUpdate.Add("ADMINISTRATOR");
			fieldsToUpdate.Add("CONTRIBUTOR");
			fieldsToUpdate.Add("WEBDESIGNER");
			fieldsToUpdate.Add("READER");
			fieldsToUpdate.Add("GUEST");
			fieldsToUpdate.Add("EDITOR");
			EnumerableRowCollection<DataRow> rowsTo = dtTo.AsEnumerable();
			EnumerableRowCollection<DataRow> rowsFrom = dtFrom.AsEnumerable();
			// rights is the seven standard columns plus OTHER and drives only the final
			// RowHasRights pruning; the comparisons use fieldsToUpdate and handle OTHER
			// separately.
			List<string> rights = (from f in fieldsToUpdate
				select f).ToList();
			rights.Add("OTHER");
			List<DataRow> usedF = new List<DataRow>();
			// Site administrators are collected from the to-side before any row is deleted, so a
			// user marked SITEADMIN "+" only on a GROUPID "G" row still counts. The list is used
			// to ignore SITEADMIN on ITEM-level rows of those users.
			List<string> siteAdmins = rowsTo.Where((DataRow r) => r.Field<string>("SITEADMIN") == "+").Select((DataRow r) => r.Field<string>("USER")).Distinct().ToList();
			(from r in rowsFrom
				where r["GROUPID"].ToString() == "G"
				select r).ToList().ForEach(delegate(DataRow x)
			{
				// GROUPID "G" rows are removed from both sides before the join, so they are
				// neither compared nor carried into the result.
				x.Delete();
			});
			(from r in rowsTo
				where r["GROUPID"].ToString() == "G"
				select r).ToList().ForEach(delegate(DataRow x)
			{
				x.Delete();
			});
			(from t in rowsTo
				join f in rowsFrom on new
				{
					// The key is an anonymous type, which compares all ten properties by value:
					// nullable ItemId and isAdmin match when both are null, and the string fields
					// match only with identical case. Both sides must use the same property names
					// and types for the two key types to unify.
					FarmGuid = t.Field<string>("FARMGUID"),
					SiteGuid = t.Field<string>("SITEGUID"),
					WebGuid = t.Field<string>("WEBGUID"),
					ListGuid = t.Field<string>("LISTGUID"),
					ItemId = t.Field<int?>("ItemId"),
					User = t.Field<string>("USER"),
					Group = t.Field<string>("GROUP"),
					Level = t.Field<string>("LEVEL"),
					isAdmin = t.Field<short?>("isAdmin"),
					IsSecurityUnique = t.Field<string>("ISSECURITYUNIQUE")
				} equals new
				{
					FarmGuid = f.Field<string>("FARMGUID"),
					SiteGuid = f.Field<string>("SITEGUID"),
					WebGuid = f.Field<string>("WEBGUID"),
					ListGuid = f.Field<string>("LISTGUID"),
					ItemId = f.Field<int?>("ItemId"),
					User = f.Field<string>("USER"),
					Group = f.Field<string>("GROUP"),
					Level = f.Field<string>("LEVEL"),
					isAdmin = f.Field<short?>("isAdmin"),
					IsSecurityUnique = f.Field<string>("ISSECURITYUNIQUE")
				} into tempF
				select new
				{
					// Each to-row is paired with its group of matching from-rows; DefaultIfEmpty
					// turns an empty group into a single null, so every to-row appears at least
					// once in the flattened list.
					t,
					tempF
				}).SelectMany(a => a.tempF.DefaultIfEmpty(), (a, f) => new DataRow[]
			{
				f,
				a.t
			}).ToList().ForEach(delegate(DataRow[] ft)
			{
				// ft[0] is the from-row or null and ft[1] the to-row, so a null from-row takes the
				// new-row branch of ComparePermissionRows. Nulls also go into usedF, which leaves
				// the Except below unaffected.
				ComparePermissionRows(ft[0], ft[1], fieldsToUpdate, siteAdmins);
				usedF.Add(ft[0]);
			});
			// From-rows that paired with nothing no longer exist on the to-side: their "+" values
			// become PermissionDeleted, CHANGED is set, and the row is imported into dtTo so the
			// result shows the loss.
			rowsFrom.Except(usedF).ToList().ForEach(delegate(DataRow f)
			{
				ComparePermissionRows(f, null, fieldsToUpdate, siteAdmins);
				dtTo.ImportRow(f);
			});
			// The pruning walks a snapshot of dtTo that already includes the imported rows, so
			// removed rows are pruned too. An imported row whose standard columns held only values
			// other than "+" and whose OTHER was empty ends up with nothing and is removed.
			rowsTo.ToList().ForEach(delegate(DataRow r)
			{
				if (!RowHasRights(r, rights, siteAdmins))
				{
					dtTo.Rows.Remove(r);
				}
			});
		}

		/// <summary>
		/// True when at least one column in rights is non-empty. For ITEM-level rows of a site
		/// administrator SITEADMIN does not count. Example: an ITEM row for a listed site admin
		/// with SITEADMIN "+" and every other right empty returns false, while the same values at
		/// any other LEVEL return true.
		/// </summary>
		private bool RowHasRights(DataRow row, List<string> rights, List<string> siteAdmins)
		{
			if (row["LEVEL"].ToString() == "ITEM" && siteAdmins.Contains(row["USER"].ToString()))
			{
				return rights.Where((string r) => r != "SITEADMIN" && !string.IsNullOrEmpty(row[r].ToString())).FirstOrDefault() != null;
			}
			return rights.Where((string r) => !string.IsNullOrEmpty(row[r].ToString())).FirstOrDefault() != null;
		}

		/// <summary>
		/// Writes the comparison into one row of a pair: the from-row when there is no to-row,
		/// otherwise the to-row. Each standard field is replaced with the ComparePermissions result
		/// and OTHER with the CompareCustomPermissions result, and CHANGED records whether any of
		/// them differed. fieldChanged is shared by the lambdas, so each out value is folded into
		/// changed straight after it is set.
		/// </summary>
		private void ComparePermissionRows(DataRow fromRow, DataRow toRow, List<string> fieldsToUpdate, List<string> siteAdmins)
		{
			bool changed = false;
			bool fieldChanged = false;
			// CHANGED is forced to true whatever the per-field results, so every removed row
			// survives the ChangesOnly filter in ApplyFilters.
			if (toRow == null)
			{
				fieldsToUpdate.ForEach(delegate(string field)
				{
					fromRow[field] = ComparePermissions(fromRow.Field<string>(field), string.Empty, out fieldChanged);
				});
				fromRow["OTHER"] = CompareCustomPermissions(fromRow.Field<string>("OTHER"), string.Empty, out fieldChanged);
				fromRow["CHANGED"] = true;
			}
			else if (fromRow == null)
			{
				// For ITEM-level rows of site administrators SITEADMIN is left exactly as it was,
				// so a "+" there is neither turned into PermissionAdded nor counted as a change;
				// every other standard field and OTHER are compared against empty.
				if (toRow.Field<string>("LEVEL") == "ITEM" && siteAdmins.Contains(toRow.Field<string>("USER")))
				{
					fieldsToUpdate.Where((string i) => i != "SITEADMIN").ToList().ForEach(delegate(string field)
					{
						toRow[field] = ComparePermissions(string.Empty, toRow.Field<string>(field), out fieldChanged);
						changed |= fieldChanged;
					});
				}
				else
				{
					fieldsToUpdate.ForEach(delegate(string field)
					{
						toRow[field] = ComparePermissions(string.Empty, toRow.Field<string>(field), out fieldChanged);
						changed |= fieldChanged;
					});
				}
				toRow["OTHER"] = CompareCustomPermissions(string.Empty, toRow.Field<string>("OTHER"), out fieldChanged);
				changed |= fieldChanged;
				toRow["CHANGED"] = changed;
			}
			else
			{
				// Each field's old and new values decide its output: READER going from "+" to ""
				// yields PermissionDeleted and marks the row changed, while EDITOR empty on both
				// sides stays "" and adds nothing.
				fieldsToUpdate.ForEach(delegate(string field)
				{
					toRow[field] = ComparePermissions(fromRow.Field<string>(field), toRow.Field<string>(field), out fieldChanged);
					changed |= fieldChanged;
				});
				toRow["OTHER"] = CompareCustomPermissions(fromRow.Field<string>("OTHER"), toRow.Field<string>("OTHER"), out fieldChanged);
				changed |= fieldChanged;
				toRow["CHANGED"] = changed;
			}
		}

		/// <summary>
		/// Maps one standard permission cell from old to new, treating null as empty. Equal values
		/// return the new value with no change; an old "+" returns PermissionDeleted; a new "+"
		/// returns PermissionAdded; any other differing pair returns empty and reports no change.
		/// Example: "+" to "" gives PermissionDeleted, "" to "+" gives PermissionAdded, "x" to ""
		/// gives "" with no change.
		/// </summary>
		private string ComparePermissions(string from, string to, out bool changed)
		{
			if (from == null)
			{
				from = string.Empty;
			}
			if (to == null)
			{
				to = string.Empty;
			}
			if (from == to)
			{
				changed = false;
				return to;
			}
			// The old-value check comes first, so "+" changing to any other non-empty value is
			// also reported as deleted.
			if (from == "+")
			{
				changed = true;
				return xcAdminResources.PermissionDeleted;
			}
			if (to == "+")
			{
				changed = true;
				return xcAdminResources.PermissionAdded;
			}
			changed = false;
			return string.Empty;
		}

		/// <summary>
		/// Merges two comma lists of custom level names into one sorted list in which names only in
		/// the new list carry "-[" + PermissionAdded + "]", names only in the old list carry "-[" +
		/// PermissionDeleted + "]", and shared names stay plain. Example: old "Approve,Design" and
		/// new "Design,Review" give Approve with the deleted marker, Design, and Review with the
		/// added marker, and changed is true.
		/// </summary>
		private string CompareCustomPermissions(string from, string to, out bool changed)
		{
			if (from == null)
			{
				from = string.Empty;
			}
			if (to == null)
			{
				to = string.Empty;
			}
			List<string> lstFrom = from.Split(',').ToList();
			List<string> lstTo = to.Split(',').ToList();
			// Splitting an empty string yields one empty entry; Remove deletes only the first
			// empty entry, so "" becomes an empty list while a list with several empty entries
			// keeps the rest.
			lstFrom.Remove(string.Empty);
			lstTo.Remove(string.Empty);
			List<string> added = lstTo.Except(lstFrom).ToList();
			// Additions are found by set difference, removals through the count: swapping one name
			// for another keeps the counts equal but is caught by added, and a pure removal is
			// caught by the count difference.
			changed = added.Count > 0 || lstFrom.Count != lstTo.Count;
			string deletedMark = $"-[{xcAdminResources.PermissionDeleted}]";
			string addedMark = $"-[{xcAdminResources.PermissionAdded}]";
			lstTo = lstTo.ConvertAll(delegate(string p)
			{
				p = $"{p}{(added.Contains(p) ? addedMark : string.Empty)}";
				return p;
			});
			// Removed names are found against the already-marked new list; this works because only
			// added names were rewritten, and those are not in the old list anyway.
			lstFrom.Except(lstTo).ToList().ForEach(delegate(string p)
			{
				p = $"{p}{deletedMark}";
				lstTo.Add(p);
			});
			// List.Sort uses the current culture's string order, so marked and plain names
			// interleave alphabetically instead of being grouped by kind of change.
			lstTo.Sort();
			return string.Join(",", lstTo.ToArray());
		}

		/// <summary>
		/// Site-level, uncached ACTIVITYBYPOST traversal; the user list and the date range travel
		/// as three positional auxiliary values in that order. HasErrors is always false because
		/// this Traverse overload does not surface the traversal's error flag.
		/// </summary>
		public DataSet GetActivityByPost(string RootType, string guid, string webguid, string taskid, string SessionId, out bool HasErrors, string sUsers, string asOfDate, string asOfDateEnd)
		{
			HasErrors = false;
			string[] sAttributes = new string[1]
			{
				"ACTIVITYBYPOST"
			};
			string[] sAxulliary = new string[3]
			{
				sUsers,
				asOfDate,
				asOfDateEnd
			};
			return Traverse(SPLevel.SITE, "ACTIVITYBYPOST", sAttributes, sAxulliary, guid, RootType, isCached: false);
		}

		/// <summary>
		/// Same pattern as GetActivityByPost, with the date range followed by the profile property
		/// name as the auxiliary values.
		/// </summary>
		public DataSet GetActivityByProfile(string RootType, string guid, string webguid, string taskid, string SessionId, string asOfDate, string asOfDateEnd, string propertyName, out bool HasErrors)
		{
			HasErrors = false;
			string[] sAttributes = new string[1]
			{
				"ACTIVITYBYPROFILE"
			};
			string[] sAxulliary = new string[3]
			{
				asOfDate,
				asOfDateEnd,
				propertyName
			};
			return Traverse(SPLevel.SITE, "ACTIVITYBYPROFILE", sAttributes, sAxulliary, guid, RootType, isCached: false);
		}

		/// <summary>
		/// Enable is sent as its bool text, "True" or "False", in the only auxiliary slot.
		/// </summary>
		public DataSet GetSharedWithItems(string RootType, string guid, string webguid, string taskid, string SessionId, bool Enable, out bool HasErrors)
		{
			HasErrors = false;
			string[] sAttributes = new string[1]
			{
				"SHAREDWITHDOCUMENTS"
			};
			string[] sAxulliary = new string[1]
			{
				Enable.ToString()
			};
			return Traverse(SPLevel.SITE, "SHAREDWITHDOCUMENTS", sAttributes, sAxulliary, guid, RootType, isCached: false);
		}

		/// <summary>
		/// Passes a null auxiliary array, so the SHAREDWITHMEDOCUMENTS operation receives no extra
		/// values.
		/// </summary>
		public DataSet GetSharedWithMeItems(string RootType, string guid, string webguid, string taskid, string SessionId, out bool HasErrors)
		{
			HasErrors = false;
			string[] sAttributes = new string[1]
			{
				"SHAREDWITHMEDOCUMENTS"
			};
			string[] sAxulliary = null;
			return Traverse(SPLevel.SITE, "SHAREDWITHMEDOCUMENTS", sAttributes, sAxulliary, guid, RootType, isCached: false);
		}

		/// <summary>
		/// Produces the user-rights report. When isReport says to traverse, it picks a level and
		/// attribute set from the guids supplied, folds custom permission levels into
		/// limitPermission, packs fifteen positional auxiliary values, runs the USERRIGHTS
		/// traversal and normalises the result into xcUserRights, xcADTable and PermittedUsersDS.
		/// Otherwise it reads the task log's stored TraverseSet table. HasErrors carries the
		/// traversal's error flag.
		/// </summary>
		public DataSet GetUserRights(string sUsers, bool isCached, string RootType, string guid, string webguid, string listguid, string taskid, string SessionId, bool isUniqueOnly, bool IncludeImplicit, bool IncludeADTable, string limitPermission, bool AnonymousOnly, bool DirectUsersOnly, bool IncludeListsandItems, string SPGrpNameIncludes, string SPGrpsToConsider, bool IncludeItems, string userProfilePropertyName, string userProfilePropertyValue, string CustomPermissionLevels, string LimitOrphansByType, bool CalculateTotals, out bool HasErrors, bool ShowExternalUsersOnly)
		{
			GetCaller(SessionId);
			// External-user filtering applies only under the client object model; elsewhere the
			// flag is forced off before it is packed.
			ShowExternalUsersOnly = (SPAccessC.isClientOM ? ShowExternalUsersOnly : false);
			HasErrors = false;
			string[] sAttributes = new string[15]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"WEBURL",
				"SITEURL",
				"GROUPID",
				"USER",
				"SITEGUID",
				"WEBGUID",
				"IsSecurityUnique",
				"RIGHTS",
				"LIST",
				"ADMEMBER",
				"OTHERSUMMARY",
				"GroupHasNoPermissions"
			};
			// The web attribute set adds SELECTEDPERMISSIONS and ISADGROUP; it replaces
			// sAttributes whenever a web guid or SPGrpsToConsider is supplied.
			string[] sWebAttributes = new string[17]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"GROUPID",
				"WEBURL",
				"USER",
				"SITEGUID",
				"WEBGUID",
				"IsSecurityUnique",
				"RIGHTS",
				"LIST",
				"SELECTEDPERMISSIONS",
				"ISADGROUP",
				"ADMEMBER",
				"OTHERSUMMARY",
				"GroupHasNoPermissions"
			};
			// The @GHOST@ user value turns caching off and appends the AllowOrphanDelete
			// attribute; it also decides what goes into auxiliary slot 8 below and which rows
			// NormalizeUserRights keeps.
			if (sUsers == "@GHOST@")
			{
				isCached = false;
				List<string> attributeList = new List<string>();
				attributeList.AddRange(sAttributes);
				attributeList.Add("AllowOrphanDelete");
				sAttributes = attributeList.ToArray();
			}
			// This display label is replaced by the account name NT Authority\authenticated users
			// before it is packed.
			if (sUsers == "All Users (windows)")
			{
				sUsers = "NT Authority\\authenticated users";
			}
			// No web guid means SITE level with the placeholder "a". A web guid means the web
			// attributes, uncached, at WEB level, or LIST when a list guid is also given; a web
			// guid of "@@@@" is also replaced by "a". Example: web guid set and list guid empty
			// gives WEB.
			if (isReport(taskid, SessionId))
			{
				SPLevel level = SPLevel.SITE;
				if (string.IsNullOrEmpty(webguid))
				{
					webguid = "a";
				}
				else
				{
					sAttributes = sWebAttributes;
					if (string.IsNullOrEmpty(listguid))
					{
						level = SPLevel.WEB;
					}
					else
					{
						level = SPLevel.LIST;
					}
					if (webguid == "@@@@")
					{
						webguid = "a";
					}
					isCached = false;
				}
				// A non-empty SPGrpsToConsider clears the web guid after the level was chosen and
				// selects the web attributes; a null value is normalised to empty so slot 7 is
				// never null.
				if (!string.IsNullOrEmpty(SPGrpsToConsider))
				{
					webguid = string.Empty;
					sAttributes = sWebAttributes;
				}
				else
				{
					SPGrpsToConsider = string.Empty;
				}
				// Including lists and items forces LIST level and item output whatever was chosen
				// above, with "@@@@" standing in for a missing list guid.
				if (IncludeListsandItems)
				{
					level = SPLevel.LIST;
					IncludeItems = true;
					if (string.IsNullOrEmpty(listguid))
					{
						listguid = "@@@@";
					}
				}
				DataSet dataSet = null;
				List<string> customLevels = new List<string>();
				if (!string.IsNullOrEmpty(CustomPermissionLevels))
				{
					customLevels.AddRange(CustomPermissionLevels.Split(','));
				}
				// Custom levels are appended to limitPermission as extra comma entries, and a
				// limitPermission of "any" in any case is cleared first when custom levels exist.
				// Example: "ANY" with "Approve,Review" becomes "Approve,Review"; "READER" with
				// "Approve" becomes "READER,Approve".
				if (!string.IsNullOrEmpty(limitPermission) && limitPermission.ToLower() == "any" && customLevels.Count > 0)
				{
					limitPermission = string.Empty;
				}
				foreach (string item in customLevels)
				{
					limitPermission += ((!string.IsNullOrEmpty(limitPermission)) ? ("," + item) : item);
				}
				// An orphan type of "all" in any case is sent as empty.
				if (!string.IsNullOrEmpty(LimitOrphansByType) && LimitOrphansByType.ToLower() == "all")
				{
					LimitOrphansByType = string.Empty;
				}
				// Slot order is fixed; GetUserToGroupPermissions builds its thirteen-slot array in
				// the same order. Slot 8 carries LimitOrphansByType for @GHOST@ requests and
				// SPGrpNameIncludes otherwise, and flags travel as "True" or "False".
				string[] sAxulliary = new string[15]
				{
					sUsers,
					webguid,
					listguid,
					isUniqueOnly.ToString(),
					IncludeImplicit.ToString(),
					limitPermission,
					DirectUsersOnly.ToString(),
					SPGrpsToConsider,
					(sUsers == "@GHOST@") ? LimitOrphansByType : SPGrpNameIncludes,
					userProfilePropertyName,
					userProfilePropertyValue,
					IncludeItems.ToString(),
					AnonymousOnly.ToString(),
					CalculateTotals.ToString(),
					ShowExternalUsersOnly.ToString()
				};
				// This overload returns the traversal's error flag through HasErrors.
				dataSet = Traverse(level, "USERRIGHTS", sAttributes, sAxulliary, guid, RootType, isCached, ref HasErrors);
				NormalizeUserRights(dataSet, sUsers, IncludeADTable, CalculateTotals);
				return dataSet;
			}
			// Reached when a task id is given and its cached UsrMgrData is missing or marked as
			// run: the earlier result is read back from the task log instead of traversing again.
			return GetTaskLogResults(taskid, "TraverseSet", sAttributes);
		}

		/// <summary>
		/// Rebuilds the first table of ds into the three tables the user-rights callers read:
		/// xcUserRights (the source rows plus a GroupProcessed column), xcADTable (AD group
		/// members, filled only when IncludeADTable is set) and PermittedUsersDS (one totals row
		/// when the CalculatedTotals cache entry for TaskID has entries). The tables ds held before
		/// are cleared, so callers must read the new ones after the call.
		/// </summary>
		private void NormalizeUserRights(DataSet ds, string sUsers, bool IncludeADTable, bool CalculateTotals)
		{
			DataTable userRightsTable = ds.Tables[0].Clone();
			// Select with an empty filter returns only current rows, so rows a caller already
			// deleted are not copied.
			DataRow[] sourceRows = ds.Tables[0].Select("", "");
			if (!userRightsTable.Columns.Contains("GroupProcessed"))
			{
				DataColumn column = new DataColumn("GroupProcessed", typeof(string));
				userRightsTable.Columns.Add(column);
			}
			string groupName = "";
			string userLogin = "";
			string processedGroupName = "";
			foreach (DataRow sourceRow in sourceRows)
			{
				DataRow newRow = userRightsTable.NewRow();
				newRow.ItemArray = sourceRow.ItemArray;
				groupName = newRow["GROUP"].ToString();
				userLogin = newRow["USER"].ToString();
				// For rows flagged as empty groups the grouping name becomes the USER value
				// instead of GROUP, except for groups whose lower-cased name starts with nt
				// authority, all authenticated or builtin.
				if (newRow.Table.Columns["ISEMPTYGROUP"] != null && newRow["ISEMPTYGROUP"].ToString() == "1" && !groupName.ToLower().StartsWith("nt authority") && !groupName.ToLower().StartsWith("all authenticated") && !groupName.ToLower().StartsWith("builtin"))
				{
					groupName = newRow["USER"].ToString();
				}
				// GroupProcessed keeps the text before the first "->". Example: "Owners->DOM\Team"
				// gives "Owners"; a name without an arrow is used whole.
				if (groupName.Contains("->"))
				{
					processedGroupName = groupName.Substring(0, groupName.IndexOf("->"));
				}
				else
				{
					processedGroupName = groupName;
				}
				newRow.SetField("GroupProcessed", processedGroupName);
				// In @GHOST@ reports rows for the anonymous-user resource name are dropped; every
				// other row is added.
				if (sUsers != "@GHOST@" || !(userLogin == xcAdminResources.Anonymous_User))
				{
					if (newRow.Table.Columns.Contains("USERNAME") && newRow["USERNAME"] != null)
					{
						string displayName = newRow["USERNAME"].ToString();
						// When the stored display name is just the login repeated, ignoring case,
						// and the row names its web application, the display name is fetched again
						// for that application; a WAPGUID that is not a GUID string makes the Guid
						// constructor throw FormatException.
						if (!string.IsNullOrEmpty(userLogin) && !string.IsNullOrEmpty(displayName) && userLogin.ToLower() == displayName.ToLower() && newRow.Table.Columns.Contains("WAPGUID") && newRow["WAPGUID"] != null)
						{
							string wapGuid = newRow["WAPGUID"].ToString();
							if (!string.IsNullOrEmpty(wapGuid))
							{
								displayName = PermissionsCommon.GetDisplayName(new Guid(wapGuid), userLogin);
								newRow.SetField("USERNAME", displayName);
							}
						}
					}
					userRightsTable.Rows.Add(newRow);
				}
			}
			userRightsTable.TableName = "xcUserRights";
			DataTable adTable = new DataTable();
			adTable.TableName = "xcADTable";
			adTable.Columns.Add(new DataColumn
			{
				ColumnName = "SERVER",
				DataType = typeof(string)
			});
			adTable.Columns.Add(new DataColumn
			{
				ColumnName = "GROUP",
				DataType = typeof(string)
			});
			adTable.Columns.Add(new DataColumn
			{
				ColumnName = "USER",
				DataType = typeof(string)
			});
			// AD members are looked up for rows whose ISGROUP is "1" after trimming or whose
			// ADMEMBER is "1", so with IncludeADTable set the source table must have both columns.
			if (IncludeADTable)
			{
				EnumerableRowCollection<DataRow> enumerableRowCollection = from row in userRightsTable.AsEnumerable()
					where (row["ISGROUP"] != DBNull.Value && row["ISGROUP"].ToString().Trim() == "1") || row["ADMEMBER"].ToString() == "1"
					select row;
				// CopyToDataTable throws on an empty sequence, so the member lookup runs only when
				// at least one group row exists.
				if (enumerableRowCollection != null && enumerableRowCollection.Count() > 0)
				{
					PermissionsCommon.GetAdTableMembers(enumerableRowCollection.CopyToDataTable(), ref adTable);
				}
			}
			DataTable permittedUsersTable = new DataTable();
			permittedUsersTable.TableName = "PermittedUsersDS";
			// The totals dictionary is read from xcCache under "CalculatedTotals" + TaskID, and
			// its entry count becomes TPermitted on a single farm row; a null or empty dictionary
			// leaves PermittedUsersDS with its columns and no rows.
			Dictionary<string, UserName> calculatedTotals = (Dictionary<string, UserName>)xcCache.getStoredCacheObject("CalculatedTotals" + TaskID, true);
			ReportsCommon.createColumns(new string[3]
			{
				"FARMGUID",
				"FARMNAME",
				"TPermitted"
			}, permittedUsersTable);
			if (calculatedTotals != null && calculatedTotals.Count > 0)
			{
				DataRow totalsRow = permittedUsersTable.NewRow();
				totalsRow["FARMGUID"] = SPAccessC.GetFarmId().ToString();
				totalsRow["FARMNAME"] = Common.getFarmObject().sName;
				totalsRow["TPermitted"] = calculatedTotals.Count.ToString();
				permittedUsersTable.Rows.Add(totalsRow);
			}
			// Table order is xcUserRights, xcADTable, PermittedUsersDS, so callers that take
			// Tables[0] get the user rights.
			ds.Tables.Clear();
			ds.Tables.Add(userRightsTable);
			ds.Tables.Add(adTable);
			ds.Tables.Add(permittedUsersTable);
		}

		/// <summary>
		/// Builds a user-to-group permissions view from two GetUserRights runs: the first, direct
		/// users only at list and item depth, gives the users' own rows; the second, over the
		/// "SPGROUPSALL" group set, gives each group's rights. The returned DataSet holds the
		/// user-to-group table first and the group rights table second.
		/// </summary>
		public DataSet GetUserAndGroupRights(string sUsers, bool isCached, string RootType, string guid, string webguid, string listguid, string taskid, string SessionId, bool isUniqueOnly, bool IncludeImplicit, bool IncludeADTable, string limitPermission, bool AnonymousOnly, bool DirectUsersOnly, bool IncludeListsandItems, string SPGrpNameIncludes, string SPGrpsToConsider, bool IncludeItems, string userProfilePropertyName, string userProfilePropertyValue, string CustomPermissionLevels, bool IncludeSPGroups, bool IncludeADGroups, bool ShowExternalUsersOnly)
		{
			bool HasErrors = false;
			ShowExternalUsersOnly = (SPAccessC.isClientOM ? ShowExternalUsersOnly : false);
			DataSet directUserRights = GetUserRights(sUsers, false, RootType, guid, webguid, listguid, taskid, SessionId, isUniqueOnly, IncludeImplicit, IncludeADTable, limitPermission, AnonymousOnly, true, true, "", "", IncludeItems, userProfilePropertyName, userProfilePropertyValue, CustomPermissionLevels, "", false, out HasErrors, ShowExternalUsersOnly);
			// A copy is taken so the rows can be reshaped after directUserRights has its tables
			// cleared.
			DataTable dt = directUserRights.Tables[0].Copy();
			dt.TableName = "xcUserRights";
			// Anonymous access rows are left out. adGroupRows keeps only the AD group rows, which feed
			// the group-rights build.
			DataRow[] directUserRows = (from row in dt.AsEnumerable()
				where string.IsNullOrEmpty(row.Field<string>("GROUP")) && row.Field<string>("USER") != "<Anonymous Access>"
				select row).ToArray();
			DataRow[] adGroupRows = (from row in dt.AsEnumerable()
				where string.IsNullOrEmpty(row.Field<string>("GROUP")) && row.Field<string>("USER") != "<Anonymous Access>" && row["ISGROUP"].ToString() == "1"
				select row).ToArray();
			// CopyToDataTable throws on an empty sequence, so when no direct rows exist the copied
			// table is cleared instead, keeping its columns for the builders below.
			if (directUserRows != null && directUserRows.Count() > 0)
			{
				dt = directUserRows.CopyToDataTable();
			}
			else
			{
				dt.Rows.Clear();
			}
			directUserRights.Tables.Clear();
			// Second run: no users, no web guid, limitPermission "ANY", DirectUsersOnly off and
			// SPGrpsToConsider "SPGROUPSALL"; inside GetUserRights the non-empty group setting
			// also selects the web attribute set. Its HasErrors replaces the first run's, and
			// neither is returned.
			DataSet spGroupRights = GetUserRights("", false, RootType, guid, "", "", taskid, SessionId, isUniqueOnly, IncludeImplicit, IncludeADTable, "ANY", AnonymousOnly, false, true, "", "SPGROUPSALL", IncludeItems, userProfilePropertyName, userProfilePropertyValue, CustomPermissionLevels, "", false, out HasErrors, ShowExternalUsersOnly);
			DataTable groupRightsTable = spGroupRights.Tables[0].Copy();
			// A group counts as having rights when any of ADMINISTRATOR, CONTRIBUTOR, WEBDESIGNER,
			// READER or EDITOR is "+", or OTHER is non-blank; SITEADMIN or GUEST alone does not
			// qualify.
			DataRow[] groupsWithRights = (from gr in groupRightsTable.AsEnumerable()
				where !string.IsNullOrEmpty(gr.Field<string>("GROUP")) && (gr.Field<string>("ADMINISTRATOR") == "+" || gr.Field<string>("CONTRIBUTOR") == "+" || gr.Field<string>("WEBDESIGNER") == "+" || gr.Field<string>("READER") == "+" || gr.Field<string>("EDITOR") == "+" || (!string.IsNullOrEmpty(gr.Field<string>("OTHER")) && gr.Field<string>("OTHER").Trim() != ""))
				select gr).ToArray();
			groupRightsTable = PermissionsCommon.BuildGroupRightsDt(groupRightsTable, groupsWithRights, adGroupRows, IncludeSPGroups, IncludeADGroups);
			List<UserGroupPermissions> userGroupPerms = PermissionsCommon.GetUserGroupPerms(dt, groupRightsTable);
			DataTable userToGroupTable = PermissionsCommon.BuildUserToGroupPermsDT(dt, userGroupPerms);
			spGroupRights.Tables.Clear();
			spGroupRights.Tables.Add(userToGroupTable);
			spGroupRights.Tables.Add(groupRightsTable);
			return spGroupRights;
		}

		/// <summary>
		/// Delegates to ReportsCommon with the instance selection; no traversal runs.
		/// </summary>
		public DataSet GetProfileProperties(string sessionId, string sCulture)
		{
			return ReportsCommon.GetProfileProperties(sessionId, sCulture, selection);
		}

		/// <summary>
		/// Dropdown data for the SPGpsLOV code list, with the same name given for both lookup
		/// arguments.
		/// </summary>
		public DataSet GetSPGpsLOV(string sessionId, string sCulture)
		{
			GetCaller(sessionId);
			return ReportsCommon.GetDropdownCodes(sCulture, sessionId, "SPGpsLOV", "SPGpsLOV");
		}

		/// <summary>
		/// Permission-level list for one object; the three false flags are passed straight through
		/// to ReportsCommon.PopulatePermissions along with the selection.
		/// </summary>
		public DataSet GETSPGrpPermissionsLOV(string culture, string guid, string type, string SessionId)
		{
			GetCaller(SessionId);
			return ReportsCommon.PopulatePermissions(culture, guid, type, SessionId, false, false, selection, false);
		}

		/// <summary>
		/// Runs the COMPREHENSIVEDOCUMENT traversal only when there is something to search for: a
		/// user list, or both a profile property name and value. Without either it returns one
		/// empty table; with criteria but isReport returning false it returns a DataSet with no
		/// tables.
		/// </summary>
		public DataSet GetUserDocuments(string sUsers, string RootType, string guid, string webguid, string taskid, string SessionId, string userProfilePropertyName, string userProfilePropertyValue)
		{
			DataSet dataSet = new DataSet();
			if (!string.IsNullOrEmpty(sUsers) || (!string.IsNullOrEmpty(userProfilePropertyName) && !string.IsNullOrEmpty(userProfilePropertyValue)))
			{
				GetCaller(SessionId);
				string[] sAttributes = new string[13]
				{
					"CREATEDDOCNAME",
					"MODIFIEDDOCNAME",
					"CHECKEDOUTTODOCNAME",
					"URL",
					"WAPINIT",
					"USER",
					"SITE",
					"WEB",
					"WEBURL",
					"SITEURL",
					"LISTNAME",
					"DOCURL",
					"ERROR"
				};
				if (isReport(taskid, SessionId))
				{
					SPLevel level = SPLevel.SITE;
					if (string.IsNullOrEmpty(webguid))
					{
						webguid = "a";
					}
					// Auxiliary slots are users, web guid ("a" when none), profile property name
					// and value; GetUserWorkflowAndTasks and GetUserGroups use the same four-slot
					// layout.
					string[] sAxulliary = new string[4]
					{
						sUsers,
						webguid,
						userProfilePropertyName,
						userProfilePropertyValue
					};
					dataSet = Traverse(level, "COMPREHENSIVEDOCUMENT", sAttributes, sAxulliary, guid, RootType, isCached: false);
				}
			}
			else
			{
				DataTable dataTable = new DataTable();
				dataSet.Tables.Add(dataTable);
			}
			return dataSet;
		}

		/// <summary>
		/// Web-level, uncached BROKENLINKS traversal with no auxiliary values.
		/// </summary>
		public DataSet GetLinkInfo(string guid, string RootType, string SessionId, string upperLevel, string sTitle, string sType, string sURLBase)
		{
			string[] sAttributes = new string[9]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBGUID",
				"SITEGUID",
				"WEBURL",
				"CONTENTDB",
				"LINKLISTINFO"
			};
			string operation_cd = "BROKENLINKS";
			bool isCached = false;
			string[] sAxulliary = null;
			return Traverse(SPLevel.WEB, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached);
		}

		/// <summary>
		/// Runs the GETSPALERTS traversal and rebuilds its first table into a filtered alerts
		/// table. A row is kept only if its AlertID is non-empty and not already kept, it belongs
		/// to a requested user when any are given, its event, frequency and type match exactly when
		/// those filters are set, and its title contains sTitle case-insensitively when that is
		/// set.
		/// </summary>
		public DataSet GetSPAlerts(string guid, string RootType, string SessionId, string upperLevel, string sUsers, string sEvent, string sFrequency, string sTitle, string sType, string sURLBase, string userProfilePropertyName, string userProfilePropertyValue)
		{
			string[] sAttributes = new string[9]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBGUID",
				"SITEGUID",
				"WEBURL",
				"CONTENTDB",
				"SPALERTS"
			};
			string operation_cd = "GETSPALERTS";
			bool isCached = false;
			string[] sAxulliary = new string[3]
			{
				sUsers,
				userProfilePropertyName,
				userProfilePropertyValue
			};
			DataSet dataSet = Traverse(SPLevel.SITE, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached);
			// Rows with an empty AlertID are left out by this filter expression.
			string filterExpression = "AlertID <> '' ";
			string sort = "";
			DataRow[] alertRows = dataSet.Tables[0].Select(filterExpression, sort);
			DataTable alertsTable = dataSet.Tables[0].Clone();
			alertsTable.Columns.Add(new DataColumn("Link", typeof(string)));
			alertsTable.Columns.Add(new DataColumn("altKey", typeof(int)));
			// Making AlertID the primary key lets Rows.Find detect a repeat; only rows already
			// added to the new table count, so the first kept row for an ID wins.
			alertsTable.PrimaryKey = new DataColumn[1]
			{
				alertsTable.Columns["AlertID"]
			};
			List<string> users = new List<string>();
			// The ';'-separated user list is handed to VersionCompatible.GetClaimsAwareUserList
			// with the selection before rows are matched against UserForAlert.
			if (!string.IsNullOrEmpty(sUsers))
			{
				string[] userNames = sUsers.Split(';');
				users.AddRange(userNames);
				VersionCompatible.GetClaimsAwareUserList(selection, users);
			}
			int keptCount = 0;
			bool keepRow = true;
			foreach (DataRow alertRow in alertRows)
			{
				keepRow = true;
				DataRow newRow = alertsTable.NewRow();
				newRow.ItemArray = alertRow.ItemArray;
				if (users != null && users.Count > 0)
				{
					keepRow = false;
					if (users.Contains(alertRow["UserForAlert"].ToString()))
					{
						keepRow = true;
					}
				}
				string alertId = CoreCommon.xc2string(alertRow["AlertID"]);
				if (alertsTable.Rows.Find(alertId) != null)
				{
					keepRow = false;
				}
				if (!string.IsNullOrEmpty(sEvent) && sEvent != alertRow["EventType"].ToString())
				{
					keepRow = false;
				}
				if (!string.IsNullOrEmpty(sFrequency) && sFrequency != alertRow["AlertFrequency"].ToString())
				{
					keepRow = false;
				}
				if (!string.IsNullOrEmpty(sType) && sType != alertRow["AlertType"].ToString())
				{
					keepRow = false;
				}
				if (!string.IsNullOrEmpty(sTitle) && !((string)alertRow["TitleOfAlert"]).ToLower().Contains(sTitle.ToLower()))
				{
					keepRow = false;
				}
				// Kept rows get a link to the alert manager page carrying the session id, and a
				// 0-based altKey in keeping order. Example: AlertIDs A, A, B that pass every
				// filter give A with altKey 0 and B with altKey 1; the second A is dropped.
				if (keepRow)
				{
					string value = sURLBase + "xcSPAlertMgr.aspx?TASK=ChangeSPAlerts&SessionId=" + SessionId;
					newRow.SetField("Link", value);
					newRow.SetField("altKey", keptCount);
					alertsTable.Rows.Add(newRow);
					keptCount++;
				}
			}
			dataSet.Tables.Clear();
			dataSet.Tables.Add(alertsTable);
			return dataSet;
		}

		/// <summary>
		/// Same gate, auxiliary layout and result shapes as GetUserDocuments, running
		/// COMPREHENSIVEWORKFLOW.
		/// </summary>
		public DataSet GetUserWorkflowAndTasks(string sUsers, string RootType, string guid, string webguid, string taskid, string SessionId, string userProfilePropertyName, string userProfilePropertyValue)
		{
			DataSet dataSet = new DataSet();
			if (!string.IsNullOrEmpty(sUsers) || (!string.IsNullOrEmpty(userProfilePropertyName) && !string.IsNullOrEmpty(userProfilePropertyValue)))
			{
				GetCaller(SessionId);
				string[] sAttributes = new string[26]
				{
					"CREATEDWORKFLOW",
					"TASKPARTICIPANT",
					"DISPLAYWORKFLOW",
					"DISPLAYTASK",
					"WAPINIT",
					"USER",
					"SITE",
					"WEB",
					"WEBURL",
					"SITEURL",
					"WFDESCRIPTION",
					"LISTNAME",
					"TASKCREATEDDATE",
					"TASKTYPE",
					"TASKDESCRIPTION",
					"TASKSTATUS",
					"WORKFLOWNAME",
					"LISTITEMWITHWORFLOW",
					"RUNNINGINSTANCE",
					"MODIFYURL",
					"LISTID",
					"ITEMID",
					"WFLISTSETTINGS",
					"DOCSWORKFLOWS",
					"STATUSURL",
					"ERROR"
				};
				if (isReport(taskid, SessionId))
				{
					SPLevel level = SPLevel.SITE;
					if (string.IsNullOrEmpty(webguid))
					{
						webguid = "a";
					}
					string[] sAxulliary = new string[4]
					{
						sUsers,
						webguid,
						userProfilePropertyName,
						userProfilePropertyValue
					};
					dataSet = Traverse(level, "COMPREHENSIVEWORKFLOW", sAttributes, sAxulliary, guid, RootType, isCached: false);
				}
			}
			else
			{
				DataTable dataTable = new DataTable();
				dataSet.Tables.Add(dataTable);
			}
			return dataSet;
		}

		/// <summary>
		/// Same gate, auxiliary layout and result shapes as GetUserDocuments, running
		/// COMPREHENSIVEUSERGROUPS.
		/// </summary>
		public DataSet GetUserGroups(string sUsers, string RootType, string guid, string webguid, string taskid, string SessionId, string userProfilePropertyName, string userProfilePropertyValue)
		{
			DataSet dataSet = new DataSet();
			if (!string.IsNullOrEmpty(sUsers) || (!string.IsNullOrEmpty(userProfilePropertyName) && !string.IsNullOrEmpty(userProfilePropertyValue)))
			{
				GetCaller(SessionId);
				string[] sAttributes = new string[14]
				{
					"ADGROUP",
					"SPGROUP",
					"USER",
					"DISPLAYNAME",
					"WAPINIT",
					"SITE",
					"SITEGUID",
					"WEB",
					"WEBURL",
					"SITEURL",
					"ADERROR",
					"SPERROR",
					"SHOWAD",
					"SHOWSP"
				};
				if (isReport(taskid, SessionId))
				{
					SPLevel level = SPLevel.SITE;
					if (string.IsNullOrEmpty(webguid))
					{
						webguid = "a";
					}
					string[] sAxulliary = new string[4]
					{
						sUsers,
						webguid,
						userProfilePropertyName,
						userProfilePropertyValue
					};
					dataSet = Traverse(level, "COMPREHENSIVEUSERGROUPS", sAttributes, sAxulliary, guid, RootType, isCached: false);
				}
			}
			else
			{
				DataTable dataTable = new DataTable();
				dataSet.Tables.Add(dataTable);
			}
			return dataSet;
		}

		/// <summary>
		/// Decides between traversing and reading stored results. No task id: traverse. Task id
		/// with a UsrMgrData cached under "UM_" + taskid: traverse only if its blnRun is false.
		/// Task id with nothing cached: do not traverse. The fetched object stays in UMData, and
		/// later traversals on this instance pass it on.
		/// </summary>
		private bool isReport(string taskid, string SessionId)
		{
			bool mustTraverse = string.IsNullOrEmpty(taskid);
			if (!mustTraverse)
			{
				UMData = xcCache.getStoredCacheObject("UM_" + taskid) as UsrMgrData;
				if (UMData != null)
				{
					mustTraverse = !UMData.blnRun;
				}
				else
				{
					mustTraverse = false;
				}
			}
			return mustTraverse;
		}

		/// <summary>
		/// Reads the TopInfo table of a task log; when it is missing an empty table with the five
		/// listed columns comes back instead.
		/// </summary>
		public DataSet GetTaskTop(string taskID, string SessionId)
		{
			GetCaller(SessionId);
			string[] sColumns = new string[5]
			{
				"Users",
				"type",
				"guid",
				"CopyTo",
				"Warnings"
			};
			return GetTaskLogResults(taskID, "TopInfo", sColumns);
		}

		/// <summary>
		/// Task detail rows filtered by sSearch, wrapped in a DataSet.
		/// </summary>
		public DataSet GetTaskDetail(string taskID, string sSearch, string SessionId)
		{
			GetCaller(SessionId);
			return DataSetWrap(ReportsCommon.GetTaskDetails(taskID, sSearch));
		}

		/// <summary>
		/// WAP-level WAPPOLICIES traversal, or the task log's userWAP table when isReport says not
		/// to traverse.
		/// </summary>
		public DataSet GetUserPolicies(string sUsers, bool isCached, string RootType, string guid, string webguid, string taskid, string SessionId, string userProfilePropertyName, string userProfilePropertyValue)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[4]
			{
				"WAPINIT",
				"USER",
				"WAPRIGHTS",
				"CENTRALURL"
			};
			if (isReport(taskid, SessionId))
			{
				SPLevel level = SPLevel.WAP;
				if (string.IsNullOrEmpty(webguid))
				{
					webguid = "a";
				}
				// Under the client object model the traversal is forced to use the cache and the
				// rows of its first table are then cleared, so the caller receives the columns
				// with no rows.
				if (SPAccessC.isClientOM)
				{
					isCached = true;
				}
				string[] sAxulliary = new string[4]
				{
					sUsers,
					webguid,
					userProfilePropertyName,
					userProfilePropertyValue
				};
				DataSet dataSet = Traverse(level, "WAPPOLICIES", sAttributes, sAxulliary, guid, RootType, isCached);
				if (SPAccessC.isClientOM && dataSet.Tables.Count > 0)
				{
					dataSet.Tables[0].Clear();
				}
				return dataSet;
			}
			return GetTaskLogResults(taskid, "userWAP", sAttributes);
		}

		/// <summary>
		/// Wraps a single auxiliary string into a one-element array and discards the traversal's
		/// error flag.
		/// </summary>
		private DataSet Traverse(SPLevel level, string sOperationCode, string[] sAttributes, string sAxulliary, string guid, string type, bool isCached)
		{
			string[] sAxulliaryArray = new string[1]
			{
				sAxulliary
			};
			bool TraversedWithErrors = false;
			return Traverse(level, sOperationCode, sAttributes, sAxulliaryArray, guid, type, isCached, ref TraversedWithErrors);
		}

		/// <summary>
		/// Discards the error flag for callers that do not report it.
		/// </summary>
		private DataSet Traverse(SPLevel level, string sOperationCode, string[] sAttributes, string[] sAxulliary, string guid, string type, bool isCached)
		{
			bool TraversedWithErrors = false;
			return Traverse(level, sOperationCode, sAttributes, sAxulliary, guid, type, isCached, ref TraversedWithErrors);
		}

		/// <summary>
		/// Single auxiliary string, with the error flag returned through the ref parameter.
		/// </summary>
		private DataSet Traverse(SPLevel level, string sOperationCode, string[] sAttributes, string sAxulliary, string guid, string type, bool isCached, ref bool TraversedWithErrors)
		{
			string[] sAxulliaryArray = new string[1]
			{
				sAxulliary
			};
			return Traverse(level, sOperationCode, sAttributes, sAxulliaryArray, guid, type, isCached, ref TraversedWithErrors);
		}

		/// <summary>
		/// Every report traversal ends here: the call adds the instance's scheduler flag, current
		/// user, UMData, selection and TaskID to the per-report arguments.
		/// </summary>
		private DataSet Traverse(SPLevel level, string sOperationCode, string[] sAttributes, string[] sAxulliary, string guid, string type, bool isCached, ref bool TraversedWithErrors)
		{
			return ReportsCommon.GetTraverseDS(level, sOperationCode, sAttributes, sAxulliary, guid, type, isCached, isFromScheduler, sCurrentUser, UMData, selection, TaskID, ref TraversedWithErrors);
		}

		/// <summary>
		/// Returns the named table from a task's stored results, renamed to TraverseSet whatever
		/// its stored name; when none exists an empty TraverseSet with sColumns is built, so
		/// callers always get one table.
		/// </summary>
		private DataSet GetTaskLogResults(string taskId, string tableName, string[] sColumns)
		{
			DataTable dataTable = ReportsCommon.GetTaskTable(taskId, tableName);
			if (dataTable != null)
			{
				dataTable.TableName = "TraverseSet";
			}
			else
			{
				dataTable = new DataTable("TraverseSet");
				ReportsCommon.createColumns(sColumns, dataTable);
			}
			return DataSetWrap(dataTable);
		}

		/// <summary>
		/// Always throws; report headings are not produced here.
		/// </summary>
		public DataSet GetReportHeadings(string sReportName, string sReportHeadings, string sCulture, string sTaskId, string SessionId)
		{
			throw new ControlPointException("This function - GetReportHeadings is not implemented in this interface");
		}

		/// <summary>
		/// The dropdown lookups below call ReportsCommon.GetDropdownCodes with a code list name and
		/// a result set name; this one serves the version types.
		/// </summary>
		public DataSet GetVersioningSettings(string sessionId, string sCulture)
		{
			GetCaller(sessionId);
			return ReportsCommon.GetDropdownCodes(sCulture, sessionId, "VersionTypes", "VersionLabels");
		}

		public DataSet GetLists(string sessionId, string sCulture)
		{
			GetCaller(sessionId);
			return ReportsCommon.GetDropdownCodes(sCulture, sessionId, "ListTypesComplete", "ListTypeLables");
		}

		/// <summary>
		/// The three event-list methods differ only in the enum type they pass: audit event types,
		/// audit item types and change types.
		/// </summary>
		public DataSet GetEventType(string culture, string SessionId)
		{
			GetCaller(SessionId);
			return ReportsCommon.GetEventTypes<SPAuditEventType>(culture);
		}

		public DataSet GetItemType(string culture, string SessionId)
		{
			GetCaller(SessionId);
			return ReportsCommon.GetEventTypes<SPAuditItemType>(culture);
		}

		public DataSet GetEventTypeC(string culture, string SessionId)
		{
			GetCaller(SessionId);
			return ReportsCommon.GetEventTypes<SPChangeType>(culture);
		}

		public DataSet GetDatesAvailable(string culture, bool AddStaticValues, string SessionId, bool removeCumulative)
		{
			GetCaller(SessionId);
			return ReportsCommon.GetXcDatesAvailable(culture, AddStaticValues, removeCumulative);
		}

		/// <summary>
		/// Failures are logged and rethrown inside a new Exception whose message names the method,
		/// with the caught exception as InnerException.
		/// </summary>
		public DataSet PopulatePermissions(string culture, string guid, string type, string SessionId)
		{
			try
			{
				GetCaller(SessionId);
				return ReportsCommon.PopulatePermissions(culture, guid, type, SessionId, selection, false);
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("PopulatePermissions:", e);
			}
		}

		public DataSet GetDBDatesAvailable(string culture, bool blnPages, string SessionId)
		{
			GetCaller(SessionId);
			try
			{
				return ReportsCommon.GetDBDatesAvailable(culture, blnPages);
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetDBDatesAvaliable:", e);
			}
		}

		/// <summary>
		/// Site storage comes from SiteStorageOperation with the instance context instead of a
		/// traversal.
		/// </summary>
		public DataSet GetSiteStorage(bool isCached, string guid, string RootType, string asOfDate, string SessionId, string upperLevel)
		{
			GetCaller(SessionId);
			return SiteStorageOperation.GetSiteStorage(guid, RootType, asOfDate, upperLevel, selection, sCurrentUser, isFromScheduler, TaskID);
		}

		/// <summary>
		/// Include or exclude is decided by comparing include with the localized EXCLUDE resource
		/// text; only an exact match turns the extensions into an exclusion list. Outside the
		/// client object model FileTypeStorageOperation builds the report directly; under it a
		/// LIST-level FILETYPESTORAGE traversal receives the extensions and the include flag as
		/// text.
		/// </summary>
		public DataSet GetFileTypeStorage(string guid, string webguid, string RootType, string SessionId, string fileExtensions, string include, string sCulture)
		{
			GetCaller(SessionId);
			try
			{
				DataSet dataSet = null;
				bool includeExtensions = true;
				if (include == galsaRio.Logic.Traverse.ResourceManager.GetString("EXCLUDE"))
				{
					includeExtensions = false;
				}
				if (!SPAccessC.isClientOM)
				{
					string traceTitle = "Get File Type Storage Report";
					FileTypeStorageOperation fileTypeStorageOperation = new FileTypeStorageOperation();
					LoggingUtil.WriteTrace(TraceLevel.Info, traceTitle + "Start", galsaRio.Logic.Traverse.TraverseTimingSwitch);
					string currentReportUser = GetCurrentRptUser(SessionId);
					dataSet = fileTypeStorageOperation.GetFileTypeStorageDataSet(guid, webguid, RootType, SessionId, fileExtensions, includeExtensions, sCulture, selection, HttpContext.Current, isFromScheduler, currentReportUser, TaskID);
					LoggingUtil.WriteTrace(TraceLevel.Info, traceTitle + "End", galsaRio.Logic.Traverse.TraverseTimingSwitch);
					return dataSet;
				}
				string[] sAttributes = new string[1]
				{
					"FILETYPESTORAGE"
				};
				string[] sAxulliary = new string[2]
				{
					fileExtensions,
					includeExtensions.ToString()
				};
				return Traverse(SPLevel.LIST, "FILETYPESTORAGE", sAttributes, sAxulliary, guid, RootType, isCached: false);
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetFileTypeStorage Error:", e);
			}
		}

		/// <summary>
		/// Splits listType on commas. A drill-through builds a single WEB node from ListURL and
		/// uses it as both scope and selection, passing false as the scheduler flag; otherwise the
		/// instance selection and flag are used.
		/// </summary>
		public DataSet GetWorkflowAnalysis(int InactiveDays, int Duration, string Users, string Status, string listName, string listType, bool ShowInstances, string StartedAfter, string EndedBefore, bool NameIncluded, string webguid, string listguid, bool drillThru, string ListURL)
		{
			WorkflowAnalysisOperation workflowAnalysisOperation = new WorkflowAnalysisOperation();
			List<string> listTypes = new List<string>();
			if (!string.IsNullOrEmpty(listType))
			{
				listTypes.AddRange(listType.Split(','));
			}
			DataSet result;
			if (drillThru)
			{
				PTTreeNode webNode = new GenericNodeFactory(galsaRio.Logic.SPHierarchyLevel.WEB, ListURL, false).FactoryMethod();
				// This local selection hides the field for the rest of the block.
				List<PTTreeNode> selection = new List<PTTreeNode>
				{
					webNode
				};
				result = workflowAnalysisOperation.GetWorkflowAnalysis(InactiveDays, Duration, Users, Status, listName, listTypes, StartedAfter, EndedBefore, ShowInstances, SelectionCommon.getCommonScope(selection), selection, false, TaskID);
			}
			else
			{
				result = workflowAnalysisOperation.GetWorkflowAnalysis(InactiveDays, Duration, Users, Status, listName, listTypes, StartedAfter, EndedBefore, ShowInstances, SelectionCommon.getCommonScope(selection), selection, isFromScheduler, TaskID);
			}
			return result;
		}

		/// <summary>
		/// versionSettings "All" means no version filter (null); any other text must be a
		/// VersionHistoryType name, because Enum.Parse throws ArgumentException otherwise. A
		/// drill-through scopes the report to one node built from ListURL and listguid, which must
		/// parse as a GUID.
		/// </summary>
		public DataSet GetListPropertiesReport(string listName, string listType, string versionSettings, bool NameIncluded, string webguid, string listguid, bool drillThru, string ListURL)
		{
			ListPropertiesReportOperation listPropertiesReportOperation = new ListPropertiesReportOperation();
			VersionHistoryType? versionHistoryType = default(VersionHistoryType?);
			if (versionSettings != "All")
			{
				versionHistoryType = (VersionHistoryType)Enum.Parse(typeof(VersionHistoryType), versionSettings);
			}
			List<string> listTypes = new List<string>();
			if (!string.IsNullOrEmpty(listType))
			{
				listTypes.AddRange(listType.Split(','));
			}
			DataSet result;
			if (drillThru)
			{
				PTTreeNode listNode = new GenericNodeFactory(galsaRio.Logic.SPHierarchyLevel.WEB, ListURL, new Guid(listguid), false).FactoryMethod();
				List<PTTreeNode> listSelection = new List<PTTreeNode>
				{
					listNode
				};
				result = listPropertiesReportOperation.GetListPropertiesReport(TaskID, listName, listTypes, versionHistoryType, SelectionCommon.getCommonScope(listSelection), listSelection, false, sCurrentUser);
			}
			else
			{
				result = listPropertiesReportOperation.GetListPropertiesReport(TaskID, listName, listTypes, versionHistoryType, SelectionCommon.getCommonScope(selection), selection, isFromScheduler, sCurrentUser);
			}
			return result;
		}

		/// <summary>
		/// CDBSTORAGE traversal at site level with the fixed auxiliary value "NOW" and caching on.
		/// </summary>
		public DataSet GetContentDBStorage(string guid, string RootType, string SessionId)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[20]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBGUID",
				"SITEGUID",
				"WEBURL",
				"STORAGE",
				"CONTENTDB",
				"NUMSITES",
				"CDBWARNING",
				"CDBMAXSITES",
				"CDBSIZE",
				"CDBSTATUS",
				"CDBUSED",
				"LOGSIZE",
				"LOGUSED",
				"SERVERNAME",
				"AUDITLOG_SIZE",
				"AUDITLOG_ROWNUM"
			};
			string operation_cd = "CDBSTORAGE";
			string item = "NOW";
			string[] sAxulliary = new string[1]
			{
				item
			};
			return Traverse(SPLevel.SITE, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached: true);
		}

		/// <summary>
		/// Same two-pass build as GetUserAndGroupRights, but with direct traversals and no
		/// normalisation: the first USERRIGHTS pass at LIST level gives the direct user rows, the
		/// second, reusing and editing the same auxiliary array, gives group rights, and
		/// PermissionsCommon joins them into one table.
		/// </summary>
		public DataTable GetUserToGroupPermissions(string guid, string RootType, string SessionId, string TaskId, string sUsers, bool IncludeSPGroups, bool IncludeADGroups)
		{
			string[] sAttributes = new string[37]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBGUID",
				"SITEGUID",
				"WEBURL",
				"USER",
				"GROUP",
				"GROUPID",
				"ISGROUP",
				"ADMEMBER",
				"USERNAME",
				"GROUPPROCESSED",
				"READER",
				"ADMINISTRATOR",
				"SITEADMIN",
				"GUEST",
				"CONTRIBUTOR",
				"NONE",
				"ISSECURITYUNIQUE",
				"WEBDESIGNER",
				"EDITOR",
				"OTHER",
				"GROUPADHIERARCHY",
				"ISADMIN",
				"TITLE",
				"ITEMS",
				"UNIQUE",
				"ACCESSITEMS",
				"UNIQUEITEMS",
				"LISTGUID",
				"LISTNAME",
				"LEVEL",
				"ITEMID",
				"GROUPHASNOPERMISSIONS",
				"IMG"
			};
			// Slots follow the GetUserRights order: users, web and list guid (both "@@@@"),
			// unique-only True, implicit False, no permission limit, direct users True, no group
			// set, no group-name filter, no profile property, include items True, anonymous-only
			// False.
			string[] sAxulliary = new string[13]
			{
				sUsers,
				"@@@@",
				"@@@@",
				true.ToString(),
				false.ToString(),
				"",
				true.ToString(),
				"",
				"",
				"",
				"",
				true.ToString(),
				false.ToString()
			};
			string operation_cd = "USERRIGHTS";
			DataTable directUserTable = Traverse(SPLevel.LIST, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached: false).Tables[0].Copy();
			// Both row selections are taken before the table variable is narrowed; the arrays keep
			// their rows whatever the variable later points to.
			DataRow[] adGroupRows = (from row in directUserTable.AsEnumerable()
				where string.IsNullOrEmpty(row.Field<string>("GROUP")) && row.Field<string>("USER") != "<Anonymous Access>" && row["ISGROUP"].ToString() == "1"
				select row).ToArray();
			DataRow[] directUserRows = (from row in directUserTable.AsEnumerable()
				where string.IsNullOrEmpty(row.Field<string>("GROUP")) && row.Field<string>("USER") != "<Anonymous Access>"
				select row).ToArray();
			// CopyToDataTable throws on an empty sequence, hence the fallback that clears rows but
			// keeps the columns.
			if (directUserRows != null && directUserRows.Count() > 0)
			{
				directUserTable = directUserRows.CopyToDataTable();
			}
			else
			{
				directUserTable.Rows.Clear();
			}
			// Second pass: slots 0, 1, 5, 6 and 7 become no users, web guid "a", "ANY",
			// direct-only False and "SPGROUPSALL"; every other slot keeps its first-pass value.
			sAxulliary[0] = "";
			sAxulliary[1] = "a";
			sAxulliary[5] = "ANY";
			sAxulliary[6] = false.ToString();
			sAxulliary[7] = "SPGROUPSALL";
			DataTable groupRightsTable = Traverse(SPLevel.LIST, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached: false).Tables[0].Copy();
			DataRow[] groupsWithRights = (from gr in groupRightsTable.AsEnumerable()
				where !string.IsNullOrEmpty(gr.Field<string>("GROUP")) && (gr.Field<string>("ADMINISTRATOR") == "+" || gr.Field<string>("CONTRIBUTOR") == "+" || gr.Field<string>("WEBDESIGNER") == "+" || gr.Field<string>("READER") == "+" || gr.Field<string>("EDITOR") == "+" || (!string.IsNullOrEmpty(gr.Field<string>("OTHER")) && gr.Field<string>("OTHER").Trim() != ""))
				select gr).ToArray();
			groupRightsTable = PermissionsCommon.BuildGroupRightsDt(groupRightsTable, groupsWithRights, adGroupRows, IncludeSPGroups, IncludeADGroups);
			List<UserGroupPermissions> userGroupPerms = PermissionsCommon.GetUserGroupPerms(directUserTable, groupRightsTable);
			return PermissionsCommon.CreateUserToGroupPermsTable(directUserTable, userGroupPerms);
		}

		/// <summary>
		/// Calls the public GetUserToGroupPermissions method of the passed object through
		/// reflection, building the arguments from a name-to-value dictionary. Arguments are added
		/// in the target's parameter order and only for parameters whose name is a key, so every
		/// parameter of the target needs a key or Invoke gets too few arguments; ReportManager's
		/// own method takes exactly these seven names. Flags are stored as text and converted back
		/// by addEntryToParameterList.
		/// </summary>
		public static DataTable fillUserToGroupPermsTable(object Invoker, string guid, string RootType, string SessionId, string TaskId, string sUsers, bool IncludeSPGroups, bool IncludeADGroups)
		{
			string methodName = "GetUserToGroupPermissions";
			PropertyDict propertyDict = new PropertyDict();
			propertyDict.Add("guid", guid);
			propertyDict.Add("RootType", RootType);
			propertyDict.Add("SessionId", SessionId);
			propertyDict.Add("TaskId", TaskId);
			propertyDict.Add("sUsers", sUsers);
			propertyDict.Add("IncludeSPGroups", IncludeSPGroups.ToString());
			propertyDict.Add("IncludeADGroups", IncludeADGroups.ToString());
			// GetMethod with a name alone searches public methods and throws
			// AmbiguousMatchException if the name is overloaded.
			MethodInfo method = Invoker.GetType().GetMethod(methodName);
			List<object> argumentList = new List<object>();
			ParameterInfo[] parameters = method.GetParameters();
			foreach (ParameterInfo parameterInfo in parameters)
			{
				if (propertyDict.ContainsKey(parameterInfo.Name))
				{
					string parName = parameterInfo.Name;
					argumentList = addEntryToParameterList(parameterInfo, parName, argumentList, propertyDict);
				}
			}
			object[] arguments = new object[argumentList.Count];
			for (int j = 0; j < argumentList.Count; j++)
			{
				arguments[j] = argumentList[j];
			}
			return (DataTable)method.Invoke(Invoker, arguments);
		}

		/// <summary>
		/// Fetches audit data by invoking the object's GetAuditLog method through reflection. Users
		/// are joined with ';', event and item types with ',', and both dates become long date
		/// strings in the current culture; webguid, listguid and search are blank, deleteReport is
		/// true and readFromArchive follows UseArchiveFlag. The extra TaskId key does no harm,
		/// since only keys that match a parameter name are read.
		/// </summary>
		public static DataSet FillAnomalousActivityDS(object Invoker, string ScopeType, string ScopeGuid, DateTime dtStart, DateTime dtEnd, List<string> sUsers, List<string> sEventTypes, List<string> sItemTypes, bool UseArchiveFlag, string SessionId, string sTaskID, string sCurrentUser, List<PTTreeNode> aselection)
		{
			string users = string.Join(";", sUsers.ToArray());
			string eventTypes = string.Join(",", sEventTypes.ToArray());
			string itemTypes = string.Join(",", sItemTypes.ToArray());
			string asOfDate = dtStart.ToLongDateString();
			string asOfDateEnd = dtEnd.ToLongDateString();
			string methodName = "GetAuditLog";
			PropertyDict propertyDict = new PropertyDict();
			propertyDict.Add("readFromArchive", UseArchiveFlag);
			propertyDict.Add("guid", ScopeGuid);
			propertyDict.Add("RootType", ScopeType);
			propertyDict.Add("asOfDate", asOfDate);
			propertyDict.Add("asOfDateEnd", asOfDateEnd);
			propertyDict.Add("user", users);
			propertyDict.Add("eventtype", eventTypes);
			propertyDict.Add("itemtype", itemTypes);
			propertyDict.Add("SessionId", SessionId);
			propertyDict.Add("TaskId", "");
			propertyDict.Add("webguid", "");
			propertyDict.Add("listguid", "");
			propertyDict.Add("search", "");
			propertyDict.Add("deleteReport", true);
			MethodInfo method = Invoker.GetType().GetMethod(methodName);
			List<object> argumentList = new List<object>();
			ParameterInfo[] parameters = method.GetParameters();
			foreach (ParameterInfo parameterInfo in parameters)
			{
				if (propertyDict.ContainsKey(parameterInfo.Name))
				{
					string parName = parameterInfo.Name;
					argumentList = addEntryToParameterList(parameterInfo, parName, argumentList, propertyDict);
				}
			}
			object[] arguments = new object[argumentList.Count];
			for (int j = 0; j < argumentList.Count; j++)
			{
				arguments[j] = argumentList[j];
			}
			return (DataSet)method.Invoke(Invoker, arguments);
		}

		/// <summary>
		/// Site-level cached policy traversal; the six auxiliary slots are owner, name pattern,
		/// active flag, rules and the two dates as long date strings.
		/// </summary>
		public DataSet GetControlPointPolicies(string guid, string RootType, string SessionId, string PolicyOwner, string PolicyLike, string Active, string PolicyRules, DateTime dtStart, DateTime dtEnd)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[8]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBGUID",
				"SITEGUID",
				"WEBURL",
				"OWNER"
			};
			string operation_cd = "GETCONTROLPOINTPOLICIES";
			string startDate = dtStart.ToLongDateString();
			string endDate = dtEnd.ToLongDateString();
			string[] sAxulliary = new string[6]
			{
				PolicyOwner,
				PolicyLike,
				Active,
				PolicyRules,
				startDate,
				endDate
			};
			return Traverse(SPLevel.SITE, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached: true);
		}

		/// <summary>
		/// FARMHIERARCHY traversal at LIST depth; the four flags travel as text in the slot order
		/// IncludeLists, DisplayURLs, FH_UNIQUEPERMISSIONS, FH_FOLDERSITEMS.
		/// </summary>
		public DataSet GetFarmHierarchy(string RootType, string guid, string webguid, string SessionId, bool isCached, bool IncludeLists, bool DisplayURLs, bool FH_FOLDERSITEMS, bool FH_UNIQUEPERMISSIONS)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[26]
			{
				"WAPINIT",
				"WAPURL",
				"SITE",
				"SITEGUID",
				"SITEURL",
				"WEB",
				"WEBGUID",
				"WEBURL",
				"Title",
				"Unique",
				"Items",
				"LISTGUID",
				"LEVEL",
				"ITEMID",
				"LISTNAME",
				"Img",
				"DEPTH",
				"NORMALIZEDTITLE",
				"LISTURL",
				"DOCURL",
				"URL",
				"ITEMNAME",
				"USER",
				"SORTITEM",
				"UNIQUEITEMS",
				"ISADMIN"
			};
			string operation_cd = "FARMHIERARCHY";
			// The isCached argument is overwritten: caching is off when lists are included or when
			// the first selected node is a WEB with all children, and on otherwise. Example: a
			// single WEB node with AllChildren and IncludeLists false still traverses live.
			isCached = !((selection != null && selection.Count > 0 && selection[0].type == "WEB" && selection[0].AllChildren) || IncludeLists);
			string[] sAxulliary = new string[4]
			{
				IncludeLists.ToString(),
				DisplayURLs.ToString(),
				FH_UNIQUEPERMISSIONS.ToString(),
				FH_FOLDERSITEMS.ToString()
			};
			return Traverse(SPLevel.LIST, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached);
		}

		/// <summary>
		/// Runs the SITESTORAGETREND traversal and rebuilds its table for a chart: rows are copied,
		/// newest day first, into a clone with four extra columns, TimeInterval, MAXSIZE,
		/// MAXACTIVITY and MAXCOUNT, which UpdatePendingColumns fills from the row count and the
		/// data.
		/// </summary>
		public DataSet GetSiteStorageTrend(string guid, string RootType, string asOfDate, string asOfDateEnd, string graphType, string SessionId)
		{
			GetCaller(SessionId);
			// graphType is always sent as "ST" whatever the caller passes.
			graphType = "ST";
			string[] sAttributes = new string[8]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBGUID",
				"SITEGUID",
				"WEBURL",
				"STORAGE"
			};
			string operation_cd = "SITESTORAGETREND";
			bool isCached = true;
			string[] sAxulliary = new string[3]
			{
				asOfDate,
				asOfDateEnd,
				graphType
			};
			DataSet dataSet = Traverse(SPLevel.SITE, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached);
			DataTable dataTable = dataSet.Tables[0].Clone();
			// Rows are read in descending day order, so the rebuilt table lists the newest day
			// first.
			DataRow[] rows = dataSet.Tables[0].Select("", "day DESC");
			int rowCount = dataSet.Tables[0].Rows.Count;
			DataColumn timeIntervalColumn = new DataColumn("TimeInterval", typeof(string));
			dataTable.Columns.Add(timeIntervalColumn);
			DataColumn maxSizeColumn = new DataColumn("MAXSIZE", typeof(string));
			dataTable.Columns.Add(maxSizeColumn);
			DataColumn maxActivityColumn = new DataColumn("MAXACTIVITY", typeof(string));
			dataTable.Columns.Add(maxActivityColumn);
			DataColumn maxCountColumn = new DataColumn("MAXCOUNT", typeof(string));
			dataTable.Columns.Add(maxCountColumn);
			// The bar interval depends only on how many rows came back, not on the requested date
			// range.
			char sTimeInterval = GenerateBarInterval(rowCount);
			UpdatePendingColumns(sTimeInterval, rows, ref dataTable);
			dataSet.Tables.Clear();
			dataSet.Tables.Add(dataTable);
			return dataSet;
		}

		/// <summary>
		/// Identical to GetSiteStorageTrend except for the fourth auxiliary value "GBS" sent to the
		/// traversal.
		/// </summary>
		public DataSet GetSiteStorageTrendByGroup(string guid, string RootType, string asOfDate, string asOfDateEnd, string graphType, string SessionId)
		{
			GetCaller(SessionId);
			graphType = "ST";
			string[] sAttributes = new string[8]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBGUID",
				"SITEGUID",
				"WEBURL",
				"STORAGE"
			};
			string operation_cd = "SITESTORAGETREND";
			bool isCached = true;
			string[] sAxulliary = new string[4]
			{
				asOfDate,
				asOfDateEnd,
				graphType,
				"GBS"
			};
			DataSet dataSet = Traverse(SPLevel.SITE, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached);
			DataTable dataTable = dataSet.Tables[0].Clone();
			DataRow[] rows = dataSet.Tables[0].Select("", "day DESC");
			int rowCount = dataSet.Tables[0].Rows.Count;
			DataColumn timeIntervalColumn = new DataColumn("TimeInterval", typeof(string));
			dataTable.Columns.Add(timeIntervalColumn);
			DataColumn maxSizeColumn = new DataColumn("MAXSIZE", typeof(string));
			dataTable.Columns.Add(maxSizeColumn);
			DataColumn maxActivityColumn = new DataColumn("MAXACTIVITY", typeof(string));
			dataTable.Columns.Add(maxActivityColumn);
			DataColumn maxCountColumn = new DataColumn("MAXCOUNT", typeof(string));
			dataTable.Columns.Add(maxCountColumn);
			char sTimeInterval = GenerateBarInterval(rowCount);
			UpdatePendingColumns(sTimeInterval, rows, ref dataTable);
			dataSet.Tables.Clear();
			dataSet.Tables.Add(dataTable);
			return dataSet;
		}

		/// <summary>
		/// Picks the chart bucket from the row count: up to 60 rows daily, up to 365 weekly, more
		/// monthly. Example: 60 gives 'D', 61 gives 'W', 366 gives 'M'.
		/// </summary>
		private static char GenerateBarInterval(int nRows)
		{
			char result;
			if (nRows <= 60)
			{
				result = 'D';
			}
			else if (nRows <= 365)
			{
				result = 'W';
			}
			else
			{
				result = 'M';
			}
			return result;
		}

		/// <summary>
		/// Copies the sorted rows into the chart table and computes three peaks written to every
		/// row. Daily: the largest single size, Hits and SiteCount. Weekly or monthly: rows are
		/// grouped by year plus week or month, each group is summed, and the largest sum is taken.
		/// Example: weekly sizes 10 and 15 in one week and 20 in another give MAXSIZE 25. The three
		/// peaks may come from different periods.
		/// </summary>
		private static void UpdatePendingColumns(char sTimeInterval, DataRow[] rows, ref DataTable chartTable)
		{
			int maxSiteCount = 0;
			int hits = 0;
			decimal maxSize = default(decimal);
			Dictionary<string, List<decimal>> sizesByPeriod = new Dictionary<string, List<decimal>>();
			Dictionary<string, List<int>> hitsByPeriod = new Dictionary<string, List<int>>();
			Dictionary<string, List<int>> siteCountsByPeriod = new Dictionary<string, List<int>>();
			switch (sTimeInterval)
			{
			case 'D':
				foreach (DataRow dayRow in rows)
				{
					if (Convert.ToDecimal(dayRow["size"]) > maxSize)
					{
						maxSize = Convert.ToDecimal(dayRow["size"]);
					}
					if (Convert.ToInt32(dayRow["Hits"]) > hits)
					{
						hits = Convert.ToInt32(dayRow["Hits"]);
					}
					if (Convert.ToInt32(dayRow["SiteCount"]) > maxSiteCount)
					{
						maxSiteCount = Convert.ToInt32(dayRow["SiteCount"]);
					}
					DataRow newRow = chartTable.NewRow();
					newRow.SetField("TimeInterval", sTimeInterval);
					newRow.ItemArray = dayRow.ItemArray;
					chartTable.Rows.Add(newRow);
				}
				break;
			case 'W':
				foreach (DataRow dayRow in rows)
				{
					DateTime dateTime = Convert.ToDateTime(dayRow["day"]);
					// Week numbers come from the current culture's calendar, week rule and first
					// weekday, so the same day can fall into a different bucket under another
					// culture.
					string weekNumber = GetWeekNumber(dateTime);
					if (sizesByPeriod.ContainsKey(dateTime.Year.ToString() + weekNumber))
					{
						sizesByPeriod[dateTime.Year.ToString() + weekNumber].Add(Convert.ToDecimal(dayRow["size"]));
						hitsByPeriod[dateTime.Year.ToString() + weekNumber].Add(Convert.ToInt32(dayRow["Hits"]));
						siteCountsByPeriod[dateTime.Year.ToString() + weekNumber].Add(Convert.ToInt32(dayRow["SiteCount"]));
					}
					else
					{
						sizesByPeriod.Add(dateTime.Year.ToString() + weekNumber, new List<decimal>
						{
							Convert.ToDecimal(dayRow["size"])
						});
						hitsByPeriod.Add(dateTime.Year.ToString() + weekNumber, new List<int>
						{
							Convert.ToInt32(dayRow["Hits"])
						});
						siteCountsByPeriod.Add(dateTime.Year.ToString() + weekNumber, new List<int>
						{
							Convert.ToInt32(dayRow["SiteCount"])
						});
					}
					DataRow newRow = chartTable.NewRow();
					newRow.SetField("TimeInterval", sTimeInterval);
					newRow.ItemArray = dayRow.ItemArray;
					chartTable.Rows.Add(newRow);
				}
				// Concatenating one zero gives Max a value when nothing was grouped, so an empty
				// result yields 0 instead of throwing, and the reported peak is never below 0.
				maxSize = sizesByPeriod.Select((KeyValuePair<string, List<decimal>> pair) => pair.Value.Sum((decimal x) => x)).ToArray().Concat(new decimal[1])
					.Max();
				hits = hitsByPeriod.Select((KeyValuePair<string, List<int>> pair) => pair.Value.Sum((int x) => x)).ToArray().Concat(new int[1])
					.Max();
				maxSiteCount = siteCountsByPeriod.Select((KeyValuePair<string, List<int>> pair) => pair.Value.Sum((int x) => x)).ToArray().Concat(new int[1])
					.Max();
				break;
			case 'M':
				foreach (DataRow dayRow in rows)
				{
					DateTime dateTime = Convert.ToDateTime(dayRow["day"]);
					string monthNumber = dateTime.Month.ToString(CultureInfo.CurrentCulture);
					if (sizesByPeriod.ContainsKey(dateTime.Year.ToString() + monthNumber))
					{
						sizesByPeriod[dateTime.Year.ToString() + monthNumber].Add(Convert.ToDecimal(dayRow["size"]));
						hitsByPeriod[dateTime.Year.ToString() + monthNumber].Add(Convert.ToInt32(dayRow["Hits"]));
						siteCountsByPeriod[dateTime.Year.ToString() + monthNumber].Add(Convert.ToInt32(dayRow["SiteCount"]));
					}
					else
					{
						sizesByPeriod.Add(dateTime.Year.ToString() + monthNumber, new List<decimal>
						{
							Convert.ToDecimal(dayRow["size"])
						});
						hitsByPeriod.Add(dateTime.Year.ToString() + monthNumber, new List<int>
						{
							Convert.ToInt32(dayRow["Hits"])
						});
						siteCountsByPeriod.Add(dateTime.Year.ToString() + monthNumber, new List<int>
						{
							Convert.ToInt32(dayRow["SiteCount"])
						});
					}
					DataRow newRow = chartTable.NewRow();
					newRow.SetField("TimeInterval", sTimeInterval);
					newRow.ItemArray = dayRow.ItemArray;
					chartTable.Rows.Add(newRow);
				}
				maxSize = sizesByPeriod.Select((KeyValuePair<string, List<decimal>> pair) => pair.Value.Sum((decimal x) => x)).ToArray().Concat(new decimal[1])
					.Max();
				hits = hitsByPeriod.Select((KeyValuePair<string, List<int>> pair) => pair.Value.Sum((int x) => x)).ToArray().Concat(new int[1])
					.Max();
				maxSiteCount = siteCountsByPeriod.Select((KeyValuePair<string, List<int>> pair) => pair.Value.Sum((int x) => x)).ToArray().Concat(new int[1])
					.Max();
				break;
			}
			// Every row gets the same three peak values.
			foreach (DataRow row in chartTable.Rows)
			{
				row.SetField("MAXSIZE", maxSize);
				row.SetField("MAXACTIVITY", hits);
				row.SetField("MAXCOUNT", maxSiteCount);
			}
		}

		/// <summary>
		/// Returns the week of the year as text, using the current culture's calendar, week rule
		/// and first day of week.
		/// </summary>
		public static string GetWeekNumber(DateTime dateTime)
		{
			DateTimeFormatInfo currentInfo = DateTimeFormatInfo.CurrentInfo;
			return currentInfo.Calendar.GetWeekOfYear(dateTime, currentInfo.CalendarWeekRule, currentInfo.FirstDayOfWeek).ToString(CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Site-level uncached CONTENTTYPES traversal; the seven auxiliary slots carry the selected
		/// content types, five flags as "True" or "False", and the site limit, in that order.
		/// </summary>
		public DataSet GetContentTypes(string guid, string RootType, string SessionId, string selectedCTs, bool ShowColumnNames, bool CTNotUsed, bool ShowItemUsage, bool ShowItems, bool ExcludeCommon, string LimitSitesByCT)
		{
			GetCaller(SessionId);
			bool isCached = false;
			string[] sAttributes = new string[26]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"WEBURL",
				"SITEURL",
				"WEBGUID",
				"SITEGUID",
				"WAPURL",
				"CTID",
				"NAME",
				"PARENT",
				"SOURCE",
				"GROUP",
				"INUSE",
				"COLUMNS",
				"LISTID",
				"LISTNAME",
				"INHERITED",
				"ITEMCOUNT",
				"LISTGUID",
				"SOURCEURL",
				"ITEMTITLE",
				"KEY",
				"LISTPARENT",
				"LISTSOURCE",
				"ITEMURL"
			};
			string operation_cd = "CONTENTTYPES";
			string[] sAxulliary = new string[7]
			{
				selectedCTs,
				ShowColumnNames.ToString(),
				CTNotUsed.ToString(),
				ShowItemUsage.ToString(),
				ShowItems.ToString(),
				ExcludeCommon.ToString(),
				LimitSitesByCT
			};
			return Traverse(SPLevel.SITE, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached);
		}

		/// <summary>
		/// Policy rule codes for a dropdown; like the lookups that follow, failures are logged and
		/// rethrown wrapped with the method's label.
		/// </summary>
		public DataSet PopulateRules(string sCulture, string SessionId)
		{
			try
			{
				GetCaller(SessionId);
				return ReportsCommon.GetDropdownCodes(sCulture, SessionId, "PolicyRules", "PolicyRules_DS");
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("PopulateRules: ", e);
			}
		}

		public DataSet GetOrphanTypes(string sCulture, string SessionId)
		{
			try
			{
				GetCaller(SessionId);
				return ReportsCommon.GetDropdownCodes(sCulture, SessionId, "LimitOrphans", "LimitOrphans_DS");
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("LimitOrphans: ", e);
			}
		}

		public DataSet GetSiteContentTypeCodes(string sCulture, string SessionId)
		{
			try
			{
				GetCaller(SessionId);
				return ReportsCommon.GetDropdownCodes(sCulture, SessionId, "ContentTypes", "ContentTypes_DS");
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetSiteContentTypeCodes: ", e);
			}
		}

		public DataSet GetSummaryCodes(string sCulture, string SessionId)
		{
			try
			{
				GetCaller(SessionId);
				return ReportsCommon.GetDropdownCodes(sCulture, SessionId, "Summary", "SiteSummary_DS");
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetSummaryCodes: ", e);
			}
		}

		public DataSet GetStatusCodes(string sCulture, string SessionId)
		{
			try
			{
				GetCaller(SessionId);
				return ReportsCommon.GetDropdownCodes(sCulture, SessionId, "Status", "STATUS_DS");
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetStatusCodes: ", e);
			}
		}

		public DataSet GetTrendCodes(string sCulture, string SessionId)
		{
			try
			{
				GetCaller(SessionId);
				return ReportsCommon.GetDropdownCodes(sCulture, SessionId, "Trend", "SiteSummary_DS");
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetTrendCodes: ", e);
			}
		}

		/// <summary>
		/// Audit flags for each site collection, read by a CONTENTDB-level traversal with the
		/// culture as the only auxiliary value.
		/// </summary>
		public DataSet GetSiteCollectionAudits(string sCulture, string guid, string RootType, string SessionId)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[18]
			{
				"FARM",
				"FARMGUID",
				"WAP",
				"WAPGUID",
				"WAPURL",
				"SITE",
				"SITEURL",
				"SITEGUID",
				"AUDITFLAG1",
				"AUDITFLAG2",
				"AUDITFLAG3",
				"AUDITFLAG4",
				"AUDITFLAG5",
				"AUDITFLAG6",
				"AUDITFLAG7",
				"AUDITFLAG8",
				"AUDITFLAG9",
				"AUDITFLAG10"
			};
			string operation_cd = "SITECOLLECTIONAUDIT";
			string[] sAxulliary = new string[1]
			{
				sCulture
			};
			return Traverse(SPLevel.CONTENTDB, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached: false);
		}

		/// <summary>
		/// Site-level uncached SITESUMMARY traversal. Slot order is culture, three flags,
		/// LimitFeatures, SelectFeatures, the web audit flag and the site definition;
		/// GetSiteCollectionSummary also places LimitFeatures before SelectFeatures.
		/// </summary>
		public DataSet GetSiteSummary(string sCulture, string guid, string RootType, string SessionId, bool ShowOnlyAuditOn, bool ShowOnlyActiveFeatures, bool ShowHiddenFeatures, string SelectFeatures, string LimitFeatures, bool ShowOnlyAuditOnWebs, string SiteDefinition)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[51]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"WEBURL",
				"SITEURL",
				"WEBGUID",
				"SITEGUID",
				"WAPURL",
				"SITECOL",
				"SITECOLURL",
				"Owners",
				"CONTENTDB",
				"AUDITFLAG1",
				"AUDITFLAG2",
				"AUDITFLAG3",
				"AUDITFLAG4",
				"AUDITFLAG5",
				"AUDITFLAG6",
				"AUDITFLAG7",
				"AUDITFLAG8",
				"AUDITFLAG9",
				"AUDITFLAG10",
				"DisplayName",
				"Status",
				"Hidden",
				"FeatureDescription",
				"AllowAnonymousAccess",
				"AuthenticationMode",
				"ID",
				"Author",
				"Description",
				"DateCreated",
				"HasUniquePerm",
				"Language",
				"LogoURL",
				"LogoURLDesc",
				"AllowRssFeeds",
				"LastModifiedDate",
				"Name",
				"PortalMember",
				"PortalUrl",
				"Theme",
				"ListCount",
				"SiteCount",
				"Owner",
				"FileCount",
				"Size",
				"IncludeSite",
				"WEBTemplate",
				"CustomProperties",
				"LastAccessed"
			};
			string operation_cd = "SITESUMMARY";
			string[] sAxulliary = new string[8]
			{
				sCulture,
				ShowOnlyAuditOn.ToString(),
				ShowOnlyActiveFeatures.ToString(),
				ShowHiddenFeatures.ToString(),
				LimitFeatures,
				SelectFeatures,
				ShowOnlyAuditOnWebs.ToString(),
				SiteDefinition
			};
			return Traverse(SPLevel.SITE, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached: false);
		}

		/// <summary>
		/// Farm solutions come from a FARM-level traversal; when SolutionsType is "sandboxedonly"
		/// in any case, a DataSet named Storage_VirtualServersDS holding one empty table is
		/// returned instead.
		/// </summary>
		public DataSet GetFarmSolutions(string sCulture, string guid, string RootType, string SessionId, string SolutionName, string SolutionsType)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[21]
			{
				"SERVER",
				"FARM",
				"FARMGUID",
				"WAP",
				"WAPGUID",
				"ContainsCASPolicy",
				"ContainsGlobalAssembly",
				"ContainsWebApplicationResource",
				"Deployed",
				"DeploymentState",
				"DisplayName",
				"SolutionFileName",
				"TypeName",
				"Status",
				"LastOperationResult",
				"LastOperationDetails",
				"LastOperationEndTime",
				"SolutionID",
				"LanguagePacks",
				"Version",
				"ID"
			};
			string operation_cd = "FARMSOLUTIONS";
			string[] sAxulliary = new string[1]
			{
				SolutionName
			};
			DataSet dataSet = null;
			if (SolutionsType.ToLower() == "sandboxedonly")
			{
				dataSet = new DataSet("Storage_VirtualServersDS");
				DataTable dataTable = new DataTable();
				dataSet.Tables.Add(dataTable);
				return dataSet;
			}
			return Traverse(SPLevel.FARM, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached: false);
		}

		/// <summary>
		/// Sandboxed solutions come from a CONTENTDB-level traversal; when SolutionsType is
		/// "farmonly" in any case, a DataSet named SandboxedSolutions_DS holding one empty table is
		/// returned instead.
		/// </summary>
		public DataSet GetSandboxedSolutions(string sCulture, string guid, string RootType, string SessionId, string SolutionName, string SolutionsType)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[24]
			{
				"SERVER",
				"FARM",
				"FARMGUID",
				"WAP",
				"WAPGUID",
				"SITEURL",
				"ContainsCASPolicy",
				"ContainsGlobalAssembly",
				"ContainsWebApplicationResource",
				"Deployed",
				"DeploymentState",
				"DisplayName",
				"SolutionFileName",
				"TypeName",
				"Status",
				"LastOperationResult",
				"LastOperationDetails",
				"LastOperationEndTime",
				"SolutionID",
				"LanguagePacks",
				"Version",
				"ResourceUsage",
				"Modified",
				"Web"
			};
			string[] sAxulliary = new string[1]
			{
				SolutionName
			};
			string operation_cd = "SANDBOXEDSOLUTIONS";
			DataSet dataSet = new DataSet("SandboxedSolutions_DS");
			if (SolutionsType.ToLower() == "farmonly")
			{
				DataTable dataTable = new DataTable();
				dataSet.Tables.Add(dataTable);
				return dataSet;
			}
			return Traverse(SPLevel.CONTENTDB, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached: false);
		}

		public DataSet GetSiteCollectionSummary(string sCulture, string guid, string RootType, string SessionId, bool ShowOnlyAuditOn, bool ShowOnlyActiveFeatures, bool ShowHiddenFeatures, int QuotaMin, string SelectFeatures, string LimitFeatures, string sUsers)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[40]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBGUID",
				"SITEGUID",
				"WAPURL",
				"Owner",
				"CONTENTDB",
				"DisplayName",
				"Status",
				"Hidden",
				"ADMINS",
				"AUDITFLAG1",
				"AUDITFLAG2",
				"AUDITFLAG3",
				"AUDITFLAG4",
				"AUDITFLAG5",
				"AUDITFLAG6",
				"AUDITFLAG7",
				"AUDITFLAG8",
				"AUDITFLAG9",
				"AUDITFLAG10",
				"STORAGEMAXLEVEL",
				"STORAGEWARNINGLEVEL",
				"FeatureDescription",
				"STORAGEUSED",
				"PERCENTAGEQUOTA",
				"WORKFLOW",
				"WFSTATUS",
				"WFASSOCIATIONS",
				"WFINPROGRESS",
				"ID",
				"EnableSPDesigner",
				"EnableDetachingPages",
				"EnableCustomizingMasterPages",
				"EnableManagingSiteURLStructure",
				"TrimAuditLog",
				"TrimRetention",
				"ReportStorageLocation"
			};
			string operation_cd = "SITECOLLECTIONSUMMARY";
			// A QuotaMin of zero or below is sent as 0; the user list goes in the last of the
			// eight slots.
			if (QuotaMin <= 0)
			{
				QuotaMin = 0;
			}
			string[] sAxulliary = new string[8]
			{
				sCulture,
				QuotaMin.ToString(),
				ShowOnlyAuditOn.ToString(),
				ShowOnlyActiveFeatures.ToString(),
				ShowHiddenFeatures.ToString(),
				LimitFeatures,
				SelectFeatures,
				sUsers
			};
			return Traverse(SPLevel.SITE, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached: false);
		}

		/// <summary>
		/// The traversal root is SiteCol with the root type fixed to "SITE"; culture, the audit
		/// flag and users are the auxiliary values.
		/// </summary>
		public DataSet GetWorkflows(string sCulture, string guid, string RootType, string SiteCol, string SessionId, bool bOnlyAuditOn, string sUsers)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[12]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBGUID",
				"SITEGUID",
				"WAPURL",
				"Owner",
				"WORKFLOW",
				"STATUS",
				"ASSOCIATIONS",
				"INPROGRESS"
			};
			string operation_cd = "WORKFLOWS";
			string[] sAxulliary = new string[3]
			{
				sCulture,
				bOnlyAuditOn.ToString(),
				sUsers
			};
			return Traverse(SPLevel.SITE, operation_cd, sAttributes, sAxulliary, SiteCol, "SITE", isCached: false);
		}

		/// <summary>
		/// Lists feature definitions through a Traverse that is disposed once the lookup ends. The
		/// scope is Web for the report named xcrSiteSummary and Site for any other name; sCulture
		/// must name a valid culture or the CultureInfo constructor throws.
		/// </summary>
		public DataSet GetFarmFeatures(string sReportName, string sCulture, string guid, string RootType, string SessionId, bool ShowHiddenFeatures)
		{
			GetCaller(SessionId);
			DataSet dataSet = new DataSet("FarmFeatures_DS");
			DataTable dataTable = new DataTable();
			CultureInfo culture = new CultureInfo(sCulture);
			using (Traverse trv = new Traverse(isFromScheduler, sCurrentUser))
			{
				dataTable = GetFarmFeaturesInternal(sReportName != "xcrSiteSummary", ShowHiddenFeatures, trv, culture);
			}
			dataSet.Tables.Add(dataTable);
			return dataSet;
		}

		/// <summary>
		/// Feature list for a dropdown: Site scope for xcrSiteCollectionSummary and Web scope
		/// otherwise, hidden features included, rows copied into a clone in DisplayName order; the
		/// DataSet name tells the two scopes apart.
		/// </summary>
		public DataSet PopulateFeatures(string sReportName, string sCulture, string SessionId)
		{
			GetCaller(SessionId);
			bool isSiteScope = true;
			DataSet dataSet;
			if (sReportName == "xcrSiteCollectionSummary")
			{
				dataSet = new DataSet("SiteCollectionFeatures_DS");
			}
			else
			{
				dataSet = new DataSet("SiteFeatures_DS");
				isSiteScope = false;
			}
			DataTable featuresTable = new DataTable();
			CultureInfo culture = new CultureInfo(sCulture);
			using (Traverse trv = new Traverse(isFromScheduler, sCurrentUser))
			{
				featuresTable = GetFarmFeaturesInternal(isSiteScope, true, trv, culture);
			}
			DataTable sortedFeaturesTable = featuresTable.Clone();
			DataRow[] sortedRows = featuresTable.Select("", "DisplayName ASC");
			foreach (DataRow featureRow in sortedRows)
			{
				DataRow newRow = sortedFeaturesTable.NewRow();
				newRow.ItemArray = featureRow.ItemArray;
				sortedFeaturesTable.Rows.Add(newRow);
			}
			dataSet.Tables.Add(sortedFeaturesTable);
			return dataSet;
		}

		/// <summary>
		/// Returns permitted-user totals only when this request traverses and CalculateTotals is
		/// set; otherwise one empty table. If a selected node is a WEB with all children, a LIB or
		/// a LIST, a PERMITTEDUSERS traversal runs at a level chosen from the guids; for any other
		/// selection the totals come from GetInactiveUsers for today.
		/// </summary>
		public DataSet GetPermittedUsers(string RootType, string guid, string webguid, string listguid, string taskid, string SessionId, bool CalculateTotals)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[6]
			{
				"SERVER",
				"USERNAME",
				"TPermitted",
				"DISPLAYNAME",
				"FARMNAME",
				"FARMGUID"
			};
			GetCaller(SessionId);
			bool mustTraverse = isReport(taskid, SessionId);
			bool isCached = false;
			if (mustTraverse && CalculateTotals)
			{
				bool needsPermittedUsersTraversal = false;
				foreach (PTTreeNode node in selection)
				{
					// One qualifying node is enough; the loop stops at the first.
					if ((node.AllChildren && node.type == "WEB") || node.type == "LIB" || node.type == "LIST")
					{
						needsPermittedUsersTraversal = true;
						break;
					}
				}
				if (needsPermittedUsersTraversal)
				{
					// Level example: no web guid gives SITE with "a"; a web guid without a list
					// guid gives WEB; both gives LIST.
					SPLevel level = SPLevel.SITE;
					if (string.IsNullOrEmpty(webguid))
					{
						webguid = "a";
					}
					else if (string.IsNullOrEmpty(listguid))
					{
						level = SPLevel.WEB;
					}
					else
					{
						level = SPLevel.LIST;
					}
					string[] sAxulliary = new string[2]
					{
						webguid,
						listguid
					};
					return Traverse(level, "PERMITTEDUSERS", sAttributes, sAxulliary, guid, RootType, isCached);
				}
				// Start and end are both today's date as a short date string in the current
				// culture.
				DateTime today = DateTime.Today;
				string asOfDate = today.ToShortDateString();
				string asOfDateEnd = asOfDate;
				string type = "";
				return GetInactiveUsers(guid, type, webguid, SessionId, asOfDate, asOfDateEnd, "");
			}
			DataSet dataSet = new DataSet();
			DataTable dataTable = new DataTable();
			dataSet.Tables.Add(dataTable);
			return dataSet;
		}

		/// <summary>
		/// Site-level INACTIVEUSER traversal with the dates, web guid ("a" when empty) and user
		/// list as auxiliary values. When a selection exists, the type of its first node replaces
		/// the type argument as the traversal root type.
		/// </summary>
		public DataSet GetInactiveUsers(string guid, string type, string webguid, string SessionId, string asOfDate, string asOfDateEnd, string sUsers)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[9]
			{
				"SERVER",
				"USERNAME",
				"ACTIVE",
				"TActive",
				"TInactive",
				"TPermitted",
				"DISPLAYNAME",
				"FARMNAME",
				"FARMGUID"
			};
			string operation_cd = "INACTIVEUSER";
			if (selection != null && selection.Count > 0)
			{
				SelectionCommon.getCommonScope(selection);
				type = selection[0].type;
			}
			if (string.IsNullOrEmpty(webguid))
			{
				webguid = "a";
			}
			string[] sAxulliary = new string[4]
			{
				asOfDate,
				asOfDateEnd,
				webguid,
				sUsers
			};
			bool isCached = false;
			return Traverse(SPLevel.SITE, operation_cd, sAttributes, sAxulliary, guid, type, isCached);
		}

		/// <summary>
		/// Runs one of two reports depending on ReportOnType, compared with two resource strings,
		/// and returns the same two-table layout either way: the activity table first and a
		/// CheckedOutDocReportDS table second, one of them empty with just its columns. A
		/// ReportOnType matching neither returns a DataSet with no tables.
		/// </summary>
		public DataSet GetActivityByUser(string guid, string RootType, string asOfDate, string asOfDateEnd, string FileExtensions, string excludeFileNames, string fileNamePattern, string sUsers, string SessionId, string userProfilePropertyName, string userProfilePropertyValue, string ReportOnType, bool IncludeDetails, string sCulture)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[13]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBGUID",
				"SITEGUID",
				"WEBURL",
				"ACTIVITYBYUSERDOC",
				"WAPURL",
				"DISPLAYNAME",
				"LOGGINGDB",
				"ANALYTICSDB",
				"LISTSCOPE"
			};
			// Column list of the checked-out documents table; it serves both as traversal
			// attributes and as the columns of the empty placeholder table.
			string[] checkedOutAttributes = new string[28]
			{
				"WAPINIT",
				"WEBGUID",
				"WEBURL",
				"WEB",
				"SITEGUID",
				"SITEURL",
				"SITE",
				"LISTNAME",
				"LISTGUID",
				"USERNAME",
				"USERDISPLAYNAME",
				"DOCNAME",
				"FULLURL",
				"RELATIVEDOCURL",
				"LASTMODIFIED",
				"USERSCOUNT",
				"ISDRAFT",
				"CHECKEDOUTSINCE",
				"LISTURL",
				"LOCKEDBYUSER",
				"LOCKEDDATE",
				"LOCKEXPIRES",
				"LOCKTYPE",
				"REQUIRESCHECKOUT",
				"TIMECREATED",
				"DOCNAMEWITHEXT",
				"DOCSIZE",
				"DRILLURL"
			};
			if (ReportOnType == Belvovan.CommonCore.xcAdminResources.xcrAllActivity)
			{
				bool isCached = false;
				string[] sAxulliary = new string[8]
				{
					asOfDate,
					asOfDateEnd,
					sUsers,
					userProfilePropertyName,
					userProfilePropertyValue,
					FileExtensions,
					excludeFileNames,
					fileNamePattern
				};
				DataSet dataSet = Traverse(SPLevel.SITE, "ACTIVITYBYUSER", sAttributes, sAxulliary, guid, RootType, isCached);
				DataTable emptyCheckedOutTable = new DataTable("CheckedOutDocReportDS");
				ReportsCommon.createColumns(checkedOutAttributes, emptyCheckedOutTable);
				dataSet.Tables.Add(emptyCheckedOutTable);
				return dataSet;
			}
			// Checked-out path: a WEB-level CHECKEDOUTDOC traversal whose table is renamed and
			// copied, then placed after an empty Activity_VirtualDS table built from the activity
			// attributes.
			if (ReportOnType == Belvovan.CommonCore.xcAdminResources.xcrCheckedOutDoc)
			{
				// Slot 4 is always empty; the date range follows it in slots 5 and 6.
				string[] checkedOutAxulliary = new string[10]
				{
					sUsers,
					userProfilePropertyName,
					userProfilePropertyValue,
					IncludeDetails.ToString(),
					"",
					asOfDate,
					asOfDateEnd,
					FileExtensions,
					excludeFileNames,
					fileNamePattern
				};
				DataSet checkedOutDataSet = Traverse(SPLevel.WEB, "CHECKEDOUTDOC", checkedOutAttributes, checkedOutAxulliary, guid, RootType, isCached: false);
				checkedOutDataSet.Tables[0].TableName = "CheckedOutDocReportDS";
				DataTable checkedOutTable = checkedOutDataSet.Tables[0].Copy();
				checkedOutDataSet.Tables.Clear();
				DataTable emptyActivityTable = new DataTable("Activity_VirtualDS");
				ReportsCommon.createColumns(sAttributes, emptyActivityTable);
				checkedOutDataSet.Tables.Add(emptyActivityTable);
				checkedOutDataSet.Tables.Add(checkedOutTable);
				return checkedOutDataSet;
			}
			LoggingUtil.WriteTrace(TraceLevel.Info, "GetActivityByUser: ReportOnType failed to match", galsaRio.Logic.Traverse.TraverseTimingSwitch);
			return new DataSet();
		}

		/// <summary>
		/// Same two-report switch and table layout as GetActivityByUser, using the ACTIVITYBYDOC
		/// operation on the activity path.
		/// </summary>
		public DataSet GetActivityByDoc(string guid, string RootType, string asOfDate, string asOfDateEnd, string FileExtensions, string excludeFileNames, string fileNamePattern, string sUsers, string SessionId, string userProfilePropertyName, string userProfilePropertyValue, string ReportOnType, bool IncludeDetails, string sCulture)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[13]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBGUID",
				"SITEGUID",
				"WEBURL",
				"ACTIVITYBYUSERDOC",
				"WAPURL",
				"DISPLAYNAME",
				"LOGGINGDB",
				"ANALYTICSDB",
				"LISTSCOPE"
			};
			string[] checkedOutAttributes = new string[28]
			{
				"WAPINIT",
				"WEBGUID",
				"WEBURL",
				"WEB",
				"SITEGUID",
				"SITEURL",
				"SITE",
				"LISTNAME",
				"LISTGUID",
				"USERNAME",
				"USERDISPLAYNAME",
				"DOCNAME",
				"FULLURL",
				"RELATIVEDOCURL",
				"LASTMODIFIED",
				"USERSCOUNT",
				"ISDRAFT",
				"CHECKEDOUTSINCE",
				"LISTURL",
				"LOCKEDBYUSER",
				"LOCKEDDATE",
				"LOCKEXPIRES",
				"LOCKTYPE",
				"REQUIRESCHECKOUT",
				"TIMECREATED",
				"DOCNAMEWITHEXT",
				"DOCSIZE",
				"DRILLURL"
			};
			if (ReportOnType == Belvovan.CommonCore.xcAdminResources.xcrAllActivity)
			{
				bool isCached = false;
				string[] sAxulliary = new string[8]
				{
					asOfDate,
					asOfDateEnd,
					sUsers,
					userProfilePropertyName,
					userProfilePropertyValue,
					FileExtensions,
					excludeFileNames,
					fileNamePattern
				};
				DataSet dataSet = Traverse(SPLevel.SITE, "ACTIVITYBYDOC", sAttributes, sAxulliary, guid, RootType, isCached);
				DataTable emptyCheckedOutTable = new DataTable("CheckedOutDocReportDS");
				ReportsCommon.createColumns(checkedOutAttributes, emptyCheckedOutTable);
				dataSet.Tables.Add(emptyCheckedOutTable);
				return dataSet;
			}
			if (ReportOnType == Belvovan.CommonCore.xcAdminResources.xcrCheckedOutDoc)
			{
				string[] checkedOutAxulliary = new string[10]
				{
					sUsers,
					userProfilePropertyName,
					userProfilePropertyValue,
					IncludeDetails.ToString(),
					"",
					asOfDate,
					asOfDateEnd,
					FileExtensions,
					excludeFileNames,
					fileNamePattern
				};
				DataSet checkedOutDataSet = Traverse(SPLevel.WEB, "CHECKEDOUTDOC", checkedOutAttributes, checkedOutAxulliary, guid, RootType, isCached: false);
				checkedOutDataSet.Tables[0].TableName = "CheckedOutDocReportDS";
				DataTable checkedOutTable = checkedOutDataSet.Tables[0].Copy();
				checkedOutDataSet.Tables.Clear();
				DataTable emptyActivityTable = new DataTable("Activity_VirtualDS");
				ReportsCommon.createColumns(sAttributes, emptyActivityTable);
				checkedOutDataSet.Tables.Add(emptyActivityTable);
				checkedOutDataSet.Tables.Add(checkedOutTable);
				return checkedOutDataSet;
			}
			LoggingUtil.WriteTrace(TraceLevel.Info, "GetActivityByDoc: ReportOnType failed to match", galsaRio.Logic.Traverse.TraverseTimingSwitch);
			return new DataSet();
		}

		/// <summary>
		/// Always takes the checked-out documents path, whatever ReportOnType holds, and returns
		/// the same two-table layout with an empty activity table first.
		/// </summary>
		public DataSet GetCheckedOutDocs(string guid, string RootType, string asOfDate, string asOfDateEnd, string FileExtensions, string excludeFileNames, string fileNamePattern, string sUsers, string SessionId, string userProfilePropertyName, string userProfilePropertyValue, string ReportOnType, bool IncludeDetails, string sCulture)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[13]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBGUID",
				"SITEGUID",
				"WEBURL",
				"ACTIVITYBYUSERDOC",
				"WAPURL",
				"DISPLAYNAME",
				"LOGGINGDB",
				"ANALYTICSDB",
				"LISTSCOPE"
			};
			string[] checkedOutAttributes = new string[28]
			{
				"WAPINIT",
				"WEBGUID",
				"WEBURL",
				"WEB",
				"SITEGUID",
				"SITEURL",
				"SITE",
				"LISTNAME",
				"LISTGUID",
				"USERNAME",
				"USERDISPLAYNAME",
				"DOCNAME",
				"FULLURL",
				"RELATIVEDOCURL",
				"LASTMODIFIED",
				"USERSCOUNT",
				"ISDRAFT",
				"CHECKEDOUTSINCE",
				"LISTURL",
				"LOCKEDBYUSER",
				"LOCKEDDATE",
				"LOCKEXPIRES",
				"LOCKTYPE",
				"REQUIRESCHECKOUT",
				"TIMECREATED",
				"DOCNAMEWITHEXT",
				"DOCSIZE",
				"DRILLURL"
			};
			string[] sAxulliary = new string[10]
			{
				sUsers,
				userProfilePropertyName,
				userProfilePropertyValue,
				IncludeDetails.ToString(),
				"",
				asOfDate,
				asOfDateEnd,
				FileExtensions,
				excludeFileNames,
				fileNamePattern
			};
			DataSet dataSet = Traverse(SPLevel.WEB, "CHECKEDOUTDOC", checkedOutAttributes, sAxulliary, guid, RootType, isCached: false);
			dataSet.Tables[0].TableName = "CheckedOutDocReportDS";
			DataTable checkedOutTable = dataSet.Tables[0].Copy();
			dataSet.Tables.Clear();
			DataTable emptyActivityTable = new DataTable("Activity_VirtualDS");
			ReportsCommon.createColumns(sAttributes, emptyActivityTable);
			dataSet.Tables.Add(emptyActivityTable);
			dataSet.Tables.Add(checkedOutTable);
			LoggingUtil.WriteTrace(TraceLevel.Info, "GetActivityByDoc: ReportOnType failed to match", galsaRio.Logic.Traverse.TraverseTimingSwitch);
			return dataSet;
		}

		/// <summary>
		/// LISTSTORAGE traversal at WEB level from the site guid; culture and web guid go in that
		/// order, a null web guid becoming empty.
		/// </summary>
		public DataSet GetListsStorage(string siteguid, string RootType, string webguid, string SessionId, string culture)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[11]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBGUID",
				"SITEGUID",
				"WEBURL",
				"CONTENTDB",
				"LIST",
				"VERSIONING",
				"IsHidden"
			};
			string operation_cd = "LISTSTORAGE";
			if (string.IsNullOrEmpty(webguid))
			{
				webguid = "";
			}
			string[] sAxulliary = new string[2]
			{
				culture,
				webguid
			};
			return Traverse(SPLevel.WEB, operation_cd, sAttributes, sAxulliary, siteguid, RootType, isCached: false);
		}

		public DataSet GetSiteHits(bool isCached, string guid, string RootType, string asOfDate, string asOfDateEnd, string SessionId, string upperLevel)
		{
			GetCaller(SessionId);
			return SiteActivityOperation.GetSiteHits(guid, RootType, asOfDate, asOfDateEnd, upperLevel, selection, sCurrentUser, isFromScheduler, TaskID);
		}

		/// <summary>
		/// UsedOnly switches the operation to WEBPARTSUSED. When the root type is WEB and the first
		/// selected node is a web, that node's guid is sent as a fourth auxiliary value; otherwise
		/// only names, name pattern and the closed/hidden flag are sent.
		/// </summary>
		public DataSet GetWebParts(bool isCached, bool UsedOnly, bool ClosedHiddenOnly, string guid, string RootType, string WebPartNames, string WebPartsLike, string SessionId)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[7]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"WEBURL",
				"SITEGUID",
				"WEBGUID",
				"WEBPART"
			};
			string operation_cd = "WEBPARTS";
			if (UsedOnly)
			{
				operation_cd = "WEBPARTSUSED";
			}
			string[] sAxulliary;
			if (RootType == "WEB" && selection != null && selection.Count > 0 && selection[0].type == "WEB")
			{
				sAxulliary = new string[4]
				{
					WebPartNames,
					WebPartsLike,
					ClosedHiddenOnly.ToString(),
					selection[0].guid.ToString()
				};
			}
			else
			{
				sAxulliary = new string[3]
				{
					WebPartNames,
					WebPartsLike,
					ClosedHiddenOnly.ToString()
				};
			}
			return Traverse(SPLevel.SITE, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached);
		}

		/// <summary>
		/// Dates are parsed by ReportsCommon.ParseInputDates and handed on as DateTime text in the
		/// current culture; a null result becomes an empty table so the caller always gets one
		/// table.
		/// </summary>
		public DataSet GetTopPages(string guid, string asOfDate, string asOfDateEnd, int iTop, string SessionId)
		{
			GetCaller(SessionId);
			DateTime dateFrom = default(DateTime);
			DateTime dateTo = default(DateTime);
			ReportsCommon.ParseInputDates(new string[2]
			{
				asOfDate,
				asOfDateEnd
			}, ref dateFrom, ref dateTo);
			DataTable dataTable = SiteActivityDtlOperation.GetTopPages(dateFrom.ToString(), dateTo.ToString(), guid, iTop, selection);
			if (dataTable == null)
			{
				dataTable = new DataTable();
			}
			return DataSetWrap(dataTable);
		}

		/// <summary>
		/// CONTENTDB-level GETTOPSITES traversal with caching on and no attributes. The seven slots
		/// follow GetExtremesSiteCollData's layout: asOfDate, top count, threshold, option, URL
		/// filter (empty here), then asOfDate and asOfDateEnd as the range.
		/// </summary>
		public DataSet GetTopSites(string RootType, string guid, string asOfDate, string asOfDateEnd, int iTop, decimal Threshold, string Option, string SessionId)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[0];
			string[] sAxulliary = new string[7]
			{
				asOfDate,
				iTop.ToString(),
				Threshold.ToString(),
				Option,
				string.Empty,
				asOfDate,
				asOfDateEnd
			};
			bool isCached = true;
			return Traverse(SPLevel.CONTENTDB, "GETTOPSITES", sAttributes, sAxulliary, guid, RootType, isCached);
		}

		/// <summary>
		/// Returns sCurrentUser for any SessionId, null included.
		/// </summary>
		private string GetCurrentRptUser(string SessionId)
		{
			string result = sCurrentUser;
			if (!string.IsNullOrEmpty(sCurrentUser))
			{
				result = sCurrentUser;
			}
			return result;
		}

		/// <summary>
		/// fileSizeDelta is a percentage capped at 100 and turned into a fraction for
		/// DuplicateFilesOperation: 15 becomes 0.15 and 250 becomes 1. Values at or below 100 pass
		/// unchanged before the division. Failures are logged and rethrown wrapped with the
		/// method's label.
		/// </summary>
		public DataSet GetDuplicateFiles(string guid, string SessionId, int minDuplicateNum, string requestedListBaseTypes, string includeFileExtensions, string excludeFileNames, string fileNamePattern, string sortBy, decimal fileSizeDelta, string sCulture)
		{
			string traceTitle = "Get Duplicate Files Report: ";
			try
			{
				decimal sizeDeltaPercent = fileSizeDelta;
				if (decimal.Compare(sizeDeltaPercent, 100m) > 0)
				{
					sizeDeltaPercent = 100m;
				}
				DuplicateFilesOperation duplicateFilesOperation = new DuplicateFilesOperation(sizeDeltaPercent / 100m);
				LoggingUtil.WriteTrace(TraceLevel.Info, traceTitle + "Start", galsaRio.Logic.Traverse.TraverseTimingSwitch);
				string currentReportUser = GetCurrentRptUser(SessionId);
				DataSet result = duplicateFilesOperation.GetDuplicateFilesDataSet(guid, SessionId, minDuplicateNum, requestedListBaseTypes, includeFileExtensions, excludeFileNames, fileNamePattern, sortBy, sCulture, selection, HttpContext.Current, isFromScheduler, currentReportUser);
				LoggingUtil.WriteTrace(TraceLevel.Info, traceTitle + "End", galsaRio.Logic.Traverse.TraverseTimingSwitch);
				return result;
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetDuplicateFiles Error:", e);
			}
		}

		public DataSet GetListBaseTypes(string SessionId, string sCulture)
		{
			try
			{
				GetCaller(SessionId);
				return ReportsCommon.GetDropdownCodes(sCulture, SessionId, "Duplicates_ListBaseTypes", "dsListBaseTypes");
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetListBaseTypes: ", e);
			}
		}

		public DataSet GetFileExtensions(string SessionId, string sCulture)
		{
			try
			{
				GetCaller(SessionId);
				return ReportsCommon.GetDropdownCodes(sCulture, SessionId, "Duplicates_FileExtensions", "dsFileExtensions");
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetFileExtensions: ", e);
			}
		}

		public DataSet GetExcludeFileNames(string SessionId, string sCulture)
		{
			try
			{
				GetCaller(SessionId);
				return ReportsCommon.GetDropdownCodes(sCulture, SessionId, "Duplicates_ExcludeFileNames", "dsExcludeFileNames");
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetExcludeFileNames: ", e);
			}
		}

		/// <summary>
		/// Builds the exclude-names dropdown from one of two XML lists chosen by platform version,
		/// adds an All entry and a None entry with resource labels, and returns every row sorted by
		/// label. Sorting happens on a copy's DefaultView and the rows are re-added in that order,
		/// so All and None fall among the file names by label.
		/// </summary>
		public DataSet GetExcludeFileNamesForActivityReport(string SessionId, string sCulture)
		{
			try
			{
				GetCaller(SessionId);
				List<string> fileNames = new List<string>();
				if (VersionCompatible.VersionNumber > SPVersion.SPV12)
				{
					DuplicateFilesOperation.FillFileNameListFromXML("ActivityByUserOrDoc_ExcludeFileNames2010.xml", false, ref fileNames);
				}
				else
				{
					DuplicateFilesOperation.FillFileNameListFromXML("ActivityByUserOrDoc_ExcludeFileNames2007.xml", false, ref fileNames);
				}
				DataSet dataSet = new DataSet("dsExcludeFileNamesForActivityReport");
				DataTable dataTable = new DataTable();
				DataRow dataRow = null;
				dataTable.Columns.Add("sLabel", typeof(string));
				dataTable.Columns.Add("sValue", typeof(string));
				foreach (string fileName in fileNames)
				{
					dataRow = dataTable.NewRow();
					dataRow["sLabel"] = fileName;
					dataRow["sValue"] = fileName;
					dataTable.Rows.Add(dataRow);
				}
				dataRow = dataTable.NewRow();
				dataRow["sLabel"] = xcAdminResources.Exclude_FileName_AllBuiltIn;
				dataRow["sValue"] = "All";
				dataTable.Rows.Add(dataRow);
				DataRow noneRow = dataTable.NewRow();
				noneRow["sLabel"] = xcAdminResources.Exclude_FileName_None;
				noneRow["sValue"] = "None";
				dataTable.Rows.Add(noneRow);
				DataTable sortedTable = dataTable.Copy();
				sortedTable.DefaultView.Sort = "sLabel ASC";
				dataTable.Rows.Clear();
				foreach (DataRowView sortedRowView in sortedTable.DefaultView)
				{
					dataRow = dataTable.NewRow();
					dataRow["sLabel"] = sortedRowView["sLabel"];
					dataRow["sValue"] = sortedRowView["sValue"];
					dataTable.Rows.Add(dataRow);
				}
				// AcceptChanges leaves every row in the Unchanged state before the table is
				// returned.
				dataTable.AcceptChanges();
				dataSet.Tables.Add(dataTable);
				return dataSet;
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetExcludeFileNamesForActivity: ", e);
			}
		}

		public DataSet GetSortByClause(string SessionId, string sCulture)
		{
			try
			{
				GetCaller(SessionId);
				return ReportsCommon.GetDropdownCodes(sCulture, SessionId, "Duplicates_SortByClause", "dsSortBy");
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetSortByClause: ", e);
			}
		}

		public DataSet GetSolutionType(string SessionId, string sCulture)
		{
			try
			{
				GetCaller(SessionId);
				return ReportsCommon.GetDropdownCodes(sCulture, SessionId, "SolutionTypes", "dsSolutionType");
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetSolutionType: ", e);
			}
		}

		/// <summary>
		/// Fetches site-collection extremes for one option code (AD, AA, SD or SA, set by
		/// GetExtremesSiteCollDataSet). Cached data comes from the GETTOPSITES traversal and is
		/// then adjusted per option; live data comes from GetLiveSiteCollUsageData. Every result
		/// gets a rank column.
		/// </summary>
		private DataSet GetExtremesSiteCollData(string RootType, string guid, string asOfDate, int iTop, decimal Threshold, string Option, string SessionId, bool isCached, string UrlFilter, string StartDate, string EndDate)
		{
			string currentUser = sCurrentUser;
			DataSet dataSet = null;
			string[] sAttributes = new string[0];
			// A null filter becomes empty and others are trimmed for the auxiliary slot; the
			// zero-activity fill and the live query receive UrlFilter untrimmed.
			string trimmedUrlFilter = string.IsNullOrEmpty(UrlFilter) ? string.Empty : UrlFilter.Trim();
			string[] sAxulliary = new string[7]
			{
				asOfDate,
				iTop.ToString(),
				Threshold.ToString(),
				Option,
				trimmedUrlFilter,
				StartDate,
				EndDate
			};
			List<PTTreeNode> scopeSelection = null;
			// The narrowed selection reaches only the AA zero-activity fill and the live query;
			// the cached GETTOPSITES traversal still runs with the instance selection.
			if (ExtremeReportsOperation.IsLowerNodeTypeSelected(selection))
			{
				scopeSelection = ExtremeReportsOperation.GetAcceptableSelection(selection);
			}
			else
			{
				scopeSelection = selection;
			}
			// Cached path: zero-activity rows are filtered out for AD, zero-activity data is added
			// for AA when the first table is empty, and duplicate site collections are removed for
			// both AD and AA.
			if (isCached)
			{
				dataSet = Traverse(SPLevel.CONTENTDB, "GETTOPSITES", sAttributes, sAxulliary, guid, RootType, isCached: true);
				if (Option == "AD")
				{
					dataSet = ExtremeReportsOperation.FilterOutZeroActivityRowsForCached(dataSet);
				}
				if (Option == "AA" && dataSet.Tables[0] != null && dataSet.Tables[0].Rows.Count == 0)
				{
					dataSet = ExtremeReportsOperation.AddZeroActivitySiteCollDataForCached(dataSet, iTop, Threshold, UrlFilter, asOfDate, currentUser, scopeSelection, HttpContext.Current, isFromScheduler, StartDate, EndDate);
				}
				if (Option == "AD" || Option == "AA")
				{
					dataSet = ExtremeReportsOperation.FilterDuplicateSiteCollectionsForCached(dataSet);
				}
			}
			else
			{
				// Live flags: AD sets both, AA only showZeroActivity, SD only showLargest, SA
				// neither.
				bool showZeroActivity = Option == "AD" || Option == "AA";
				bool showLargest = Option == "AD" || Option == "SD";
				dataSet = ExtremeReportsOperation.GetLiveSiteCollUsageData(showZeroActivity, showLargest, guid, asOfDate, iTop, Threshold, UrlFilter, scopeSelection, HttpContext.Current, isFromScheduler, currentUser, StartDate, EndDate);
			}
			ExtremeReportsOperation.AddRankColumn(dataSet);
			return dataSet;
		}

		/// <summary>
		/// Shared wrapper for the four site-collection extremes reports. rptUsageType maps to the
		/// option code, SMA to AD, SLA to AA, SLS to SD and SSS to SA, the same codes GetTopModes
		/// lists. Data is fetched only when RequestedUsageType is empty, ALL, or contains the
		/// report's code; otherwise a blank result comes back. Author and Owner login names are
		/// cleaned either way.
		/// </summary>
		private DataSet GetExtremesSiteCollDataSet(string RootType, string guid, string asOfDate, int iTop, decimal Threshold, string SessionId, bool isCached, string RequestedUsageType, string UrlFilter, string rptUsageType, string traceDescr, string methodName, string StartDate, string EndDate)
		{
			try
			{
				DataSet dataSet = null;
				LoggingUtil.WriteTrace(TraceLevel.Info, traceDescr + ": Start", galsaRio.Logic.Traverse.TraverseTimingSwitch);
				string option = string.Empty;
				switch (rptUsageType)
				{
				case "SMA":
					option = "AD";
					break;
				case "SLA":
					option = "AA";
					break;
				case "SLS":
					option = "SD";
					break;
				case "SSS":
					option = "SA";
					break;
				}
				// The containment test is a substring search: "SMA,SLS" requests both the
				// most-active and the largest-storage reports.
				if (string.IsNullOrEmpty(RequestedUsageType) || RequestedUsageType == "ALL" || RequestedUsageType.IndexOf(rptUsageType) >= 0)
				{
					dataSet = GetExtremesSiteCollData(RootType, guid, asOfDate, iTop, Threshold, option, SessionId, isCached, UrlFilter, StartDate, EndDate);
				}
				else
				{
					dataSet = ExtremeReportsOperation.GetBlankSiteCollUsageData();
				}
				LoggingUtil.WriteTrace(TraceLevel.Info, traceDescr + ": End", galsaRio.Logic.Traverse.TraverseTimingSwitch);
				UserNameCleaner.CleanLoginNames(dataSet, new List<string>
				{
					"Author",
					"Owner"
				});
				return dataSet;
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception(methodName + ":", e);
			}
		}

		/// <summary>
		/// Activity reports read site analytics, the only path that uses isCached and rptUsageType;
		/// storage reports read site storage data. Both get a rank column.
		/// </summary>
		private DataSet GetWebExtremesData(string guid, string StartDate, string EndDate, int iTop, decimal Threshold, string SessionId, string RequestedSiteDefinition, string UrlFilter, string rptUsageType, bool isActivity, bool isTop, bool isCached)
		{
			string currentUser = sCurrentUser;
			DataSet dataSet = null;
			dataSet = ((!isActivity) ? ExtremeReportsOperation.GetSiteStorageData(isTop, guid, StartDate, EndDate, iTop, Threshold, RequestedSiteDefinition, UrlFilter, selection, HttpContext.Current, isFromScheduler, currentUser) : ExtremeReportsOperation.GetSiteAnalytics(isTop, isCached, guid, StartDate, EndDate, iTop, Threshold, RequestedSiteDefinition, UrlFilter, selection, HttpContext.Current, isFromScheduler, currentUser, rptUsageType));
			ExtremeReportsOperation.AddRankColumn(dataSet);
			return dataSet;
		}

		/// <summary>
		/// Shared wrapper for the web extremes: the threshold is activityThreshold for activity
		/// reports and storageThreshold otherwise, the same usage-type gate applies, and only
		/// Author names are cleaned.
		/// </summary>
		private DataSet GetWebExtremesDataSet(bool isActivity, bool isTop, bool isCached, string guid, string StartDate, string EndDate, int iTop, decimal activityThreshold, decimal storageThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string UrlFilter, string rptUsageType, string traceDescr, string methodName)
		{
			try
			{
				DataSet dataSet = null;
				LoggingUtil.WriteTrace(TraceLevel.Info, traceDescr + ": Start", galsaRio.Logic.Traverse.TraverseTimingSwitch);
				decimal threshold = isActivity ? activityThreshold : storageThreshold;
				dataSet = ((string.IsNullOrEmpty(RequestedUsageType) || RequestedUsageType == "ALL" || RequestedUsageType.IndexOf(rptUsageType) >= 0) ? GetWebExtremesData(guid, StartDate, EndDate, iTop, threshold, SessionId, RequestedSiteDefinition, UrlFilter, rptUsageType, isActivity, isTop, isCached) : ExtremeReportsOperation.GetBlankWebUsageData());
				LoggingUtil.WriteTrace(TraceLevel.Info, traceDescr + ": End", galsaRio.Logic.Traverse.TraverseTimingSwitch);
				UserNameCleaner.CleanLoginNames(dataSet, new List<string>
				{
					"Author"
				});
				return dataSet;
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception(methodName + ":", e);
			}
		}

		/// <summary>
		/// Hands the list, item, page or user extremes query to ExtremeReportsOperation with the
		/// instance context, including UMData as left by any earlier isReport call, and adds a rank
		/// column.
		/// </summary>
		private DataSet GetListExtremesData(ListReportSelector rptSelector, bool isStorage, bool isTop, string guid, string RootType, int iTop, decimal Threshold, string SessionId, string RequestedSiteDefinition, string RequestedListTemplate, bool showHiddenLists, string sCulture, string UrlFilter, string asOfDate, string StartDate, string EndDate)
		{
			string currentReportUser = GetCurrentRptUser(SessionId);
			DataSet dataSet = ExtremeReportsOperation.GetListDataSet(rptSelector, isStorage, isTop, guid, RootType, iTop, Threshold, RequestedSiteDefinition, RequestedListTemplate, selection, HttpContext.Current, isFromScheduler, showHiddenLists, sCulture, UrlFilter, asOfDate, currentReportUser, UMData, TaskID, StartDate, EndDate);
			ExtremeReportsOperation.AddRankColumn(dataSet);
			return dataSet;
		}

		/// <summary>
		/// Shared wrapper for list, list item, page and user extremes. The threshold is
		/// storageThreshold for storage reports and itemThreshold otherwise. After the usage-type
		/// gate, LILA and PLA always get a blank result for their selector; omitHiddenLists is
		/// inverted into the showHiddenLists flag the data call takes. Author, Owner and
		/// ItemCreatedBy names are cleaned.
		/// </summary>
		private DataSet GetListExtremesDataSet(ListReportSelector rptSelector, bool isStorage, bool isTop, string guid, string RootType, int iTop, decimal itemThreshold, decimal storageThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string RequestedListTemplate, bool omitHiddenLists, string sCulture, string UrlFilter, string asOfDate, string rptUsageType, string traceDescr, string methodName, string StartDate, string EndDate)
		{
			try
			{
				DataSet dataSet = null;
				LoggingUtil.WriteTrace(TraceLevel.Info, traceDescr + ": Start", galsaRio.Logic.Traverse.TraverseTimingSwitch);
				decimal threshold = isStorage ? storageThreshold : itemThreshold;
				if (string.IsNullOrEmpty(RequestedUsageType) || RequestedUsageType == "ALL" || RequestedUsageType.IndexOf(rptUsageType) >= 0)
				{
					dataSet = ((rptUsageType == "LILA" || rptUsageType == "PLA") ? ExtremeReportsOperation.GetBlankListUsageData(rptSelector) : GetListExtremesData(rptSelector, isStorage, isTop, guid, RootType, iTop, threshold, SessionId, RequestedSiteDefinition, RequestedListTemplate, !omitHiddenLists, sCulture, UrlFilter, asOfDate, StartDate, EndDate));
				}
				else
				{
					dataSet = ExtremeReportsOperation.GetBlankListUsageData(rptSelector);
				}
				LoggingUtil.WriteTrace(TraceLevel.Info, traceDescr + ": End", galsaRio.Logic.Traverse.TraverseTimingSwitch);
				UserNameCleaner.CleanLoginNames(dataSet, new List<string>
				{
					"Author",
					"Owner",
					"ItemCreatedBy"
				});
				return dataSet;
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception(methodName + ":", e);
			}
		}

		/// <summary>
		/// Each public extremes entry point below only fixes the report kind and direction, a usage
		/// code and trace labels, then calls a shared wrapper.
		/// </summary>
		public DataSet GetWebMostActive(string guid, string StartDate, string EndDate, int iTop, decimal activityThreshold, decimal storageThreshold, string SessionId, bool isCached, string RequestedUsageType, string RequestedSiteDefinition, string UrlFilter)
		{
			bool isActivity = true;
			bool isTop = true;
			return GetWebExtremesDataSet(isActivity, isTop, isCached, guid, StartDate, EndDate, iTop, activityThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, UrlFilter, "WMA", "Extremes Report - Most Active Sites", "GetWebMostActive");
		}

		public DataSet GetWebLeastActive(string guid, string StartDate, string EndDate, int iTop, decimal activityThreshold, decimal storageThreshold, string SessionId, bool isCached, string RequestedUsageType, string RequestedSiteDefinition, string UrlFilter)
		{
			bool isActivity = true;
			bool isTop = false;
			return GetWebExtremesDataSet(isActivity, isTop, isCached, guid, StartDate, EndDate, iTop, activityThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, UrlFilter, "WLA", "Extremes Report - Least Active Sites", "GetWebLeastActive");
		}

		/// <summary>
		/// Storage reports always run uncached.
		/// </summary>
		public DataSet GetWebLargestStorage(string guid, string StartDate, string EndDate, int iTop, decimal activityThreshold, decimal storageThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string UrlFilter)
		{
			bool isActivity = false;
			bool isTop = true;
			bool isCached = false;
			return GetWebExtremesDataSet(isActivity, isTop, isCached, guid, StartDate, EndDate, iTop, activityThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, UrlFilter, "WLS", "Extremes Report - Sites with Largest Storage", "GetWebLargestStorage");
		}

		public DataSet GetWebSmallestStorage(string guid, string StartDate, string EndDate, int iTop, decimal activityThreshold, decimal storageThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string UrlFilter)
		{
			bool isActivity = false;
			bool isTop = false;
			bool isCached = false;
			return GetWebExtremesDataSet(isActivity, isTop, isCached, guid, StartDate, EndDate, iTop, activityThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, UrlFilter, "WSS", "Extremes Report - Sites with Smallest Storage", "GetWebSmallestStorage");
		}

		/// <summary>
		/// List reports pass an empty root type and a null as-of date.
		/// </summary>
		public DataSet GetListLargestStorage(string guid, int iTop, decimal itemThreshold, decimal storageThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string RequestedListTemplate, bool omitHiddenLists, string sCulture, string UrlFilter, string StartDate, string EndDate)
		{
			ListReportSelector rptSelector = ListReportSelector.Lists;
			bool isStorage = true;
			bool isTop = true;
			string rootType = string.Empty;
			string asOfDate = null;
			return GetListExtremesDataSet(rptSelector, isStorage, isTop, guid, rootType, iTop, itemThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, RequestedListTemplate, omitHiddenLists, sCulture, UrlFilter, asOfDate, "LLS", "Extremes Report - Lists with Largest Storage", "GetListLargestStorage", StartDate, EndDate);
		}

		public DataSet GetListSmallestStorage(string guid, int iTop, decimal itemThreshold, decimal storageThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string RequestedListTemplate, bool omitHiddenLists, string sCulture, string UrlFilter, string StartDate, string EndDate)
		{
			ListReportSelector rptSelector = ListReportSelector.Lists;
			bool isStorage = true;
			bool isTop = false;
			string rootType = string.Empty;
			string asOfDate = null;
			return GetListExtremesDataSet(rptSelector, isStorage, isTop, guid, rootType, iTop, itemThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, RequestedListTemplate, omitHiddenLists, sCulture, UrlFilter, asOfDate, "LSS", "Extremes Report - Lists with Smallest Storage", "GetListSmallestStorage", StartDate, EndDate);
		}

		public DataSet GetListLargestItemNum(string guid, int iTop, decimal itemThreshold, decimal storageThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string RequestedListTemplate, bool omitHiddenLists, string sCulture, string UrlFilter, string StartDate, string EndDate)
		{
			ListReportSelector rptSelector = ListReportSelector.Lists;
			bool isStorage = false;
			bool isTop = true;
			string rootType = string.Empty;
			string asOfDate = null;
			return GetListExtremesDataSet(rptSelector, isStorage, isTop, guid, rootType, iTop, itemThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, RequestedListTemplate, omitHiddenLists, sCulture, UrlFilter, asOfDate, "LLIN", "Extremes Report - Lists with Largest Number of Items", "GetListLargestItemNum", StartDate, EndDate);
		}

		public DataSet GetListSmallestItemNum(string guid, int iTop, decimal itemThreshold, decimal storageThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string RequestedListTemplate, bool omitHiddenLists, string sCulture, string UrlFilter, string StartDate, string EndDate)
		{
			ListReportSelector rptSelector = ListReportSelector.Lists;
			bool isStorage = false;
			bool isTop = false;
			string rootType = string.Empty;
			string asOfDate = null;
			return GetListExtremesDataSet(rptSelector, isStorage, isTop, guid, rootType, iTop, itemThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, RequestedListTemplate, omitHiddenLists, sCulture, UrlFilter, asOfDate, "LSIN", "Extremes Report - Lists with Smallest Number of Items", "GetListSmallestItemNum", StartDate, EndDate);
		}

		public DataSet GetSiteCollMostActive(string RootType, string guid, string asOfDate, int iTop, decimal Threshold, string SessionId, bool isCached, string RequestedUsageType, string UrlFilter, string StartDate, string EndDate)
		{
			return GetExtremesSiteCollDataSet(RootType, guid, asOfDate, iTop, Threshold, SessionId, isCached, RequestedUsageType, UrlFilter, "SMA", "Extremes Report - Most Active Site Collections", "GetSiteCollMostActive", StartDate, EndDate);
		}

		public DataSet GetSiteCollLeastActive(string RootType, string guid, string asOfDate, int iTop, decimal Threshold, string SessionId, bool isCached, string RequestedUsageType, string UrlFilter, string StartDate, string EndDate)
		{
			return GetExtremesSiteCollDataSet(RootType, guid, asOfDate, iTop, Threshold, SessionId, isCached, RequestedUsageType, UrlFilter, "SLA", "Extremes Report - Least Active Site Collections", "GetSiteCollLeastActive", StartDate, EndDate);
		}

		public DataSet GetSiteCollLargestStorage(string RootType, string guid, string asOfDate, int iTop, decimal Threshold, string SessionId, bool isCached, string RequestedUsageType, string UrlFilter, string StartDate, string EndDate)
		{
			return GetExtremesSiteCollDataSet(RootType, guid, asOfDate, iTop, Threshold, SessionId, isCached, RequestedUsageType, UrlFilter, "SLS", "Extremes Report - Site Collections with Largest Storage", "GetSiteCollLargestStorage", StartDate, EndDate);
		}

		public DataSet GetSiteCollSmallestStorage(string RootType, string guid, string asOfDate, int iTop, decimal Threshold, string SessionId, bool isCached, string RequestedUsageType, string UrlFilter, string StartDate, string EndDate)
		{
			return GetExtremesSiteCollDataSet(RootType, guid, asOfDate, iTop, Threshold, SessionId, isCached, RequestedUsageType, UrlFilter, "SSS", "Extremes Report - Site Collections with Smallest Storage", "GetSiteCollSmallestStorage", StartDate, EndDate);
		}

		/// <summary>
		/// Item storage reports pass -1 as itemThreshold; it is never read because isStorage
		/// selects storageThreshold.
		/// </summary>
		public DataSet GetListItemLargestStorage(string guid, int iTop, decimal storageThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string RequestedListTemplate, bool omitHiddenLists, string sCulture, string UrlFilter, string asOfDate, string StartDate, string EndDate)
		{
			ListReportSelector rptSelector = ListReportSelector.ListItems;
			bool isStorage = true;
			bool isTop = true;
			string rootType = string.Empty;
			decimal itemThreshold = -1m;
			return GetListExtremesDataSet(rptSelector, isStorage, isTop, guid, rootType, iTop, itemThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, RequestedListTemplate, omitHiddenLists, sCulture, UrlFilter, asOfDate, "LILS", "Extremes Report - List Items with Largest Storage", "GetListItemLargestStorage", StartDate, EndDate);
		}

		public DataSet GetListItemSmallestStorage(string guid, int iTop, decimal storageThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string RequestedListTemplate, bool omitHiddenLists, string sCulture, string UrlFilter, string asOfDate, string StartDate, string EndDate)
		{
			ListReportSelector rptSelector = ListReportSelector.ListItems;
			bool isStorage = true;
			bool isTop = false;
			string rootType = string.Empty;
			decimal itemThreshold = -1m;
			return GetListExtremesDataSet(rptSelector, isStorage, isTop, guid, rootType, iTop, itemThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, RequestedListTemplate, omitHiddenLists, sCulture, UrlFilter, asOfDate, "LISS", "Extremes Report - List Items with Smallest Storage", "GetListItemSmallestStorage", StartDate, EndDate);
		}

		/// <summary>
		/// The as-of date is first replaced by GetSubstituteDate, called with true for list items
		/// and false for pages and users; the -1 storage threshold is never read because isStorage
		/// is false.
		/// </summary>
		public DataSet GetMostActiveListItems(string guid, int iTop, decimal activityThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string RequestedListTemplate, bool omitHiddenLists, string sCulture, string UrlFilter, string asOfDate, string StartDate, string EndDate)
		{
			string substituteDate = ExtremeReportsOperation.GetSubstituteDate(asOfDate, true);
			ListReportSelector rptSelector = ListReportSelector.ListItems;
			bool isStorage = false;
			bool isTop = true;
			string rootType = string.Empty;
			decimal storageThreshold = -1m;
			return GetListExtremesDataSet(rptSelector, isStorage, isTop, guid, rootType, iTop, activityThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, RequestedListTemplate, omitHiddenLists, sCulture, UrlFilter, substituteDate, "LIMA", "Extremes Report - Most Active List Items", "GetMostActiveListItems", StartDate, EndDate);
		}

		public DataSet GetLeastActiveListItems(string guid, int iTop, decimal activityThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string RequestedListTemplate, bool omitHiddenLists, string sCulture, string UrlFilter, string asOfDate, string StartDate, string EndDate)
		{
			string substituteDate = ExtremeReportsOperation.GetSubstituteDate(asOfDate, true);
			ListReportSelector rptSelector = ListReportSelector.ListItems;
			bool isStorage = false;
			bool isTop = false;
			string rootType = string.Empty;
			decimal storageThreshold = -1m;
			return GetListExtremesDataSet(rptSelector, isStorage, isTop, guid, rootType, iTop, activityThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, RequestedListTemplate, omitHiddenLists, sCulture, UrlFilter, substituteDate, "LILA", "Extremes Report - Least Active List Items", "GetLeastActiveListItems", StartDate, EndDate);
		}

		/// <summary>
		/// Pages send a null list template and never omit hidden lists.
		/// </summary>
		public DataSet GetMostActivePages(string guid, int iTop, decimal activityThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string sCulture, string UrlFilter, string asOfDate, string StartDate, string EndDate)
		{
			string substituteDate = ExtremeReportsOperation.GetSubstituteDate(asOfDate, false);
			ListReportSelector rptSelector = ListReportSelector.Pages;
			bool isStorage = false;
			bool isTop = true;
			string rootType = string.Empty;
			decimal storageThreshold = -1m;
			string selectedListTemplates = null;
			bool omitHiddenLists = false;
			return GetListExtremesDataSet(rptSelector, isStorage, isTop, guid, rootType, iTop, activityThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, selectedListTemplates, omitHiddenLists, sCulture, UrlFilter, substituteDate, "PMA", "Extremes Report - Most Active Pages", "GetMostActivePages", StartDate, EndDate);
		}

		public DataSet GetLeastActivePages(string guid, int iTop, decimal activityThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string sCulture, string UrlFilter, string asOfDate, string StartDate, string EndDate)
		{
			string substituteDate = ExtremeReportsOperation.GetSubstituteDate(asOfDate, false);
			ListReportSelector rptSelector = ListReportSelector.Pages;
			bool isStorage = false;
			bool isTop = false;
			string rootType = string.Empty;
			decimal storageThreshold = -1m;
			string selectedListTemplates = null;
			bool omitHiddenLists = false;
			return GetListExtremesDataSet(rptSelector, isStorage, isTop, guid, rootType, iTop, activityThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, selectedListTemplates, omitHiddenLists, sCulture, UrlFilter, substituteDate, "PLA", "Extremes Report - Least Active Pages", "GetLeastActivePages", StartDate, EndDate);
		}

		/// <summary>
		/// When the most-active query yields no DataSet or an empty first table and
		/// RequestedUsageType is exactly UMA or ALL, the query runs again as least-active users
		/// with usage code ULA, so the report shows those users instead of nothing; a combined
		/// value such as "UMA,ULA" gets no retry.
		/// </summary>
		public DataSet GetMostActiveUsers(string RootType, string guid, int iTop, decimal activityThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string sCulture, string UrlFilter, string asOfDate, string StartDate, string EndDate)
		{
			string substituteDate = ExtremeReportsOperation.GetSubstituteDate(asOfDate, false);
			ListReportSelector rptSelector = ListReportSelector.Users;
			bool isStorage = false;
			bool isTop = true;
			decimal storageThreshold = -1m;
			string selectedListTemplates = null;
			bool omitHiddenLists = false;
			DataSet listExtremesDataSet = GetListExtremesDataSet(rptSelector, isStorage, isTop, guid, RootType, iTop, activityThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, selectedListTemplates, omitHiddenLists, sCulture, UrlFilter, substituteDate, "UMA", "Extremes Report - Most Active Users", "GetMostActiveUsers", StartDate, EndDate);
			if (listExtremesDataSet == null || listExtremesDataSet.Tables[0].Rows.Count == 0)
			{
				if (RequestedUsageType == "UMA" || RequestedUsageType == "ALL")
				{
					listExtremesDataSet = GetListExtremesDataSet(rptSelector, isStorage, false, guid, RootType, iTop, activityThreshold, storageThreshold, SessionId, "ULA", RequestedSiteDefinition, selectedListTemplates, omitHiddenLists, sCulture, UrlFilter, substituteDate, "ULA", "Extremes Report - Most Active Users", "GetLeastActiveUsers", StartDate, EndDate);
				}
			}
			return listExtremesDataSet;
		}

		public DataSet GetLeastActiveUsers(string RootType, string guid, int iTop, decimal activityThreshold, string SessionId, string RequestedUsageType, string RequestedSiteDefinition, string sCulture, string UrlFilter, string asOfDate, string StartDate, string EndDate)
		{
			string substituteDate = ExtremeReportsOperation.GetSubstituteDate(asOfDate, false);
			ListReportSelector rptSelector = ListReportSelector.Users;
			bool isStorage = false;
			bool isTop = false;
			decimal storageThreshold = -1m;
			string selectedListTemplates = null;
			bool omitHiddenLists = false;
			return GetListExtremesDataSet(rptSelector, isStorage, isTop, guid, RootType, iTop, activityThreshold, storageThreshold, SessionId, RequestedUsageType, RequestedSiteDefinition, selectedListTemplates, omitHiddenLists, sCulture, UrlFilter, substituteDate, "ULA", "Extremes Report - Least Active Users", "GetLeastActiveUsers", StartDate, EndDate);
		}

		public DataSet GetUsageTypes(string SessionId, string sCulture)
		{
			try
			{
				GetCaller(SessionId);
				return ReportsCommon.GetDropdownCodes(sCulture, SessionId, "Usage_UsageTypes", "UsageTypes");
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetUsageTypes: ", e);
			}
		}

		/// <summary>
		/// A null site definitions table yields a DataSet named SiteDefinitions with no tables.
		/// </summary>
		public DataSet GetSiteDefinitions(string SessionId, string sCulture)
		{
			try
			{
				GetCaller(SessionId);
				DataTable siteDefinitions = ReportsCommon.GetSiteDefinitions(sCulture);
				DataSet dataSet = new DataSet("SiteDefinitions");
				if (siteDefinitions != null)
				{
					dataSet.Tables.Add(siteDefinitions);
				}
				return dataSet;
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetSiteDefinitions: ", e);
			}
		}

		public DataSet GetListTypes(string SessionId, string sCulture)
		{
			try
			{
				GetCaller(SessionId);
				return ReportsCommon.GetDropdownCodes(sCulture, SessionId, "Usage_ListBaseTypes", "ListBaseTypes");
			}
			catch (Exception e)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, e.ToString(), xcDataManager.DataSwitch);
				throw new Exception("GetListTypes: ", e);
			}
		}

		/// <summary>
		/// Page data for one URL between the parsed dates; a returned table passes through
		/// ReportsCommon.Check42Many with the scheduler flag before being added, and a null table
		/// leaves the UserData DataSet empty.
		/// </summary>
		public DataSet GetPageData(string sFullURL, string guid, string asOfDate, string asOfDateEnd, string SessionId)
		{
			GetCaller(SessionId);
			DataSet dataSet = new DataSet("UserData");
			DateTime dateFrom = default(DateTime);
			DateTime dateTo = default(DateTime);
			ReportsCommon.ParseInputDates(new string[2]
			{
				asOfDate,
				asOfDateEnd
			}, ref dateFrom, ref dateTo);
			DataTable pageData = SiteActivityDtlOperation.GetPageData(dateFrom.ToString(), dateTo.ToString(), guid, sFullURL);
			if (pageData != null)
			{
				ReportsCommon.Check42Many(pageData, isFromScheduler);
				dataSet.Tables.Add(pageData);
			}
			return dataSet;
		}

		/// <summary>
		/// Uses the single-string Traverse overload, so the culture is the only auxiliary value.
		/// </summary>
		public DataSet GetRecBin(string sCulture, string guid, string RootType, string SessionId)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[7]
			{
				"WAPINIT",
				"SITE",
				"SITEGUID",
				"WEB",
				"WEBGUID",
				"WEBURL",
				"BIN"
			};
			string operation_cd = "RECBIN";
			return Traverse(SPLevel.SITE, operation_cd, sAttributes, sCulture, guid, RootType, isCached: false);
		}

		/// <summary>
		/// Returns the cached anomalous-activity table when one exists and an empty UserData
		/// DataSet otherwise; no traversal runs.
		/// </summary>
		public DataSet GetAnomalousActivity(string sCulture, string guid, string RootType, string SessionId)
		{
			GetCaller(SessionId);
			DataSet dataSet = new DataSet("UserData");
			DataTable cachedAnomalousActivity = ReportsCommon.GetCachedAnomalousActivity();
			if (cachedAnomalousActivity != null)
			{
				dataSet.Tables.Add(cachedAnomalousActivity);
			}
			return dataSet;
		}

		/// <summary>
		/// GETFILES traversal, then a rebuild that keeps only files with Size above 0, largest
		/// first, numbered in rowOrder from 0. Example: sizes 5, 0 and 9 give 9 with rowOrder 0 and
		/// 5 with rowOrder 1; the zero-size file is dropped.
		/// </summary>
		public DataSet GetFiles(string siteguid, string webguid, string RootType, string SessionId, string MaxFiles)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[9]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"WEBURL",
				"VERSION",
				"CONTENTDB",
				"FILESINFO",
				"rowOrder",
				"VERSIONING"
			};
			string operation_cd = "GETFILES";
			string[] sAxulliary = new string[2]
			{
				webguid,
				MaxFiles
			};
			DataSet dataSet = Traverse(SPLevel.SITE, operation_cd, sAttributes, sAxulliary, siteguid, RootType, isCached: false);
			DataTable filesTable = dataSet.Tables[0].Clone();
			DataRow[] filesBySize = dataSet.Tables[0].Select("Size > 0", "Size DESC");
			int rowOrder = 0;
			foreach (DataRow fileRow in filesBySize)
			{
				DataRow newRow = filesTable.NewRow();
				newRow.ItemArray = fileRow.ItemArray;
				newRow.SetField("rowOrder", rowOrder);
				filesTable.Rows.Add(newRow);
				rowOrder++;
			}
			dataSet.Tables.Clear();
			dataSet.Tables.Add(filesTable);
			return dataSet;
		}

		/// <summary>
		/// WAP, server and service summaries come from dedicated operations given the instance
		/// selection and request context, not from a traversal.
		/// </summary>
		public DataSet GetWAPSummary(bool blnGetContentDBs, string asOfDate, string SessionId)
		{
			GetCaller(SessionId);
			return SummaryWapOperation.GetWAPSummary(asOfDate, selection, HttpContext.Current);
		}

		public DataSet GetServerSummary(string SessionId, bool DisplayWMI)
		{
			GetCaller(SessionId);
			return ServersOperation.GetServerSummary(selection, HttpContext.Current, sCurrentUser, isFromScheduler, DisplayWMI);
		}

		public DataSet GetWapServiceAppsOnFarm(string SessionId)
		{
			GetCaller(SessionId);
			return VersionCompatible.GetWapServiceAppsOnFarm(selection, HttpContext.Current, sCurrentUser, isFromScheduler);
		}

		/// <summary>
		/// Sets the current thread's culture from the argument, which stays in effect for later
		/// work on the same thread, then runs a cached FARM-level GETTASKUSERS traversal with an
		/// empty auxiliary value and guid.
		/// </summary>
		public DataSet GetTaskUsers(string culture, string SessionId)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[0];
			if (!string.IsNullOrEmpty(culture))
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
			}
			return Traverse(SPLevel.FARM, "GETTASKUSERS", sAttributes, "", "", "FARM", true);
		}

		public DataSet GetFirstTaskDate(string culture, string SessionId)
		{
			GetCaller(SessionId);
			return DataSetWrap(ReportsCommon.GetFirstTaskDate(culture));
		}

		/// <summary>
		/// Same as GetTaskUsers for the GETTASKTYPES operation.
		/// </summary>
		public DataSet GetTaskTypes(string culture, string SessionId)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[0];
			if (!string.IsNullOrEmpty(culture))
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
			}
			return Traverse(SPLevel.FARM, "GETTASKTYPES", sAttributes, "", "", "FARM", true);
		}

		/// <summary>
		/// Task audit rows come from ReportsCommon with the report user and scheduler flag.
		/// </summary>
		public DataSet GetTaskAudit(string culture, string Administrator, string TaskType, string StartDate, string EndDate, string sSearch, string TaskID, string SessionId, string FarmId)
		{
			string currentReportUser = GetCurrentRptUser(SessionId);
			return DataSetWrap(ReportsCommon.GetTaskAudit(culture, Administrator, TaskType, StartDate, EndDate, sSearch, TaskID, FarmId, isFromScheduler, currentReportUser));
		}

		public DataSet GetSubmissionResults(string culture, string SubmissionId, string SessionId)
		{
			string currentReportUser = GetCurrentRptUser(SessionId);
			return DataSetWrap(ReportsCommon.GetSubmissionResults(culture, SubmissionId, currentReportUser));
		}

		/// <summary>
		/// Returns scan results either as ten synthetic rows (TestMode) or from a WEB-level
		/// SCMRESULT traversal, then optionally narrows them to one term name.
		/// </summary>
		public DataSet GetScanResultsReport(string listName, string listType, string versionSettings, string guid, string RootType, string SessionId, string listguid, string webguid, string taskid, string asOfDateStart, string asOfDateEnd, bool isCached, string FilterBySearchTerm, out bool HasErrors)
		{
			HasErrors = false;
			DataSet dataSet = new DataSet("xcScanResults");
			// The end date moves to the last second of its day: parse, add one day, subtract one
			// second, so a date at midnight becomes 23:59:59 of the same day. Parsing uses the
			// current culture and throws FormatException for text it cannot read.
			DateTime dateTime = DateTime.Parse(asOfDateEnd).AddDays(1.0).AddSeconds(-1.0);
			asOfDateEnd = dateTime.ToString();
			if (TestMode)
			{
				dataSet.Tables.Add(FillxcScanResults());
			}
			else
			{
				string[] sAxulliary = new string[4]
				{
					asOfDateStart,
					asOfDateEnd,
					isCached.ToString(),
					FilterBySearchTerm
				};
				string[] sAttributes = new string[13]
				{
					"FARMGUID",
					"WAPGUID",
					"SITEGUID",
					"WEBGUID",
					"LISTGUID",
					"SITEURL",
					"WEBURL",
					"LISTURL",
					"xcScanResults",
					"ITEMNAME",
					"DOCSTATUS",
					"SUBSTATUS",
					"TERMID"
				};
				dataSet = Traverse(SPLevel.WEB, OpNamesC.SCMRESULT, sAttributes, sAxulliary, guid, RootType, isCached, ref HasErrors);
			}
			// Term filtering compares trimmed, upper-cased names for equality. If any row matches,
			// the table is replaced by a copy holding only matching rows; if none does, it is
			// replaced by an empty table with no columns. Example: filter " term name 3 " keeps
			// the row whose TERMNAME is "Term Name 3".
			if (!string.IsNullOrEmpty(FilterBySearchTerm))
			{
				if (dataSet.Tables[0].AsEnumerable().Any((DataRow row) => FilterBySearchTerm.Trim().ToUpper() == Convert.ToString(row.Field<string>("TERMNAME")).Trim().ToUpper()))
				{
					DataTable table = dataSet.Tables[0].AsEnumerable().Where((DataRow r) => r.Field<string>("TERMNAME").Trim().ToUpper() == FilterBySearchTerm.Trim().ToUpper()).CopyToDataTable();
					dataSet.Tables.Remove(dataSet.Tables[0]);
					dataSet.Tables.Add(table);
				}
				else
				{
					DataTable dataTable = new DataTable();
					if (dataSet.Tables.Count >= 1)
					{
						dataSet.Tables.Remove(dataSet.Tables[0]);
						dataSet.Tables.Add(dataTable);
					}
					return dataSet;
				}
			}
			return dataSet;
		}

		/// <summary>
		/// Evaluated on every access through SNames.IsTrue.
		/// </summary>
		public bool TestMode => SNames.IsTrue("TESTSCANRESULTSREPORT");

		/// <summary>
		/// Ten rows numbered 1 to 10, each cell holding its column label followed by the row
		/// number, such as "Term Name 3".
		/// </summary>
		private DataTable FillxcScanResults()
		{
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add("FARMGUID", typeof(string));
			dataTable.Columns.Add("WAPGUID", typeof(string));
			dataTable.Columns.Add("SITEGUID", typeof(string));
			dataTable.Columns.Add("WEBGUID", typeof(string));
			dataTable.Columns.Add("LISTGUID", typeof(string));
			dataTable.Columns.Add("WAPNAME", typeof(string));
			dataTable.Columns.Add("SITENAME", typeof(string));
			dataTable.Columns.Add("SITEURL", typeof(string));
			dataTable.Columns.Add("WEBNAME", typeof(string));
			dataTable.Columns.Add("WEBURL", typeof(string));
			dataTable.Columns.Add("LISTNAME", typeof(string));
			dataTable.Columns.Add("LISTURL", typeof(string));
			dataTable.Columns.Add("ITEMNO", typeof(string));
			dataTable.Columns.Add("ITEMNAME", typeof(string));
			dataTable.Columns.Add("TERMNAME", typeof(string));
			for (int i = 1; i < 11; i++)
			{
				DataRow dataRow = dataTable.NewRow();
				dataRow["FARMGUID"] = $"Farm GUID {i}";
				dataRow["WAPGUID"] = $"WAP GUID {i}";
				dataRow["SITEGUID"] = $"Site GUID {i}";
				dataRow["WEBGUID"] = $"Web GUID {i}";
				dataRow["LISTGUID"] = $"List GUID {i}";
				dataRow["WAPNAME"] = $"WAP Name {i}";
				dataRow["SITENAME"] = $"Site Name {i}";
				dataRow["SITEURL"] = $"Site URL {i}";
				dataRow["WEBNAME"] = $"Web Name {i}";
				dataRow["WEBURL"] = $"Web URL {i}";
				dataRow["LISTNAME"] = $"List Name {i}";
				dataRow["LISTURL"] = $"List URL {i}";
				dataRow["ITEMNO"] = $"Item NO {i}";
				dataRow["ITEMNAME"] = $"Item Name {i}";
				dataRow["TERMNAME"] = $"Term Name {i}";
				dataTable.Rows.Add(dataRow);
			}
			return dataTable;
		}

		/// <summary>
		/// Passes an empty session id to GetCurrentRptUser, which returns sCurrentUser regardless.
		/// </summary>
		public DataSet GetProjectActivity(string culture, string StartDate, string EndDate, string ProjectUID, string ResourceUID, string TaskStatus, string AssignmentStatus, string TaskNameContains)
		{
			string currentReportUser = GetCurrentRptUser("");
			return DataSetWrap(ReportsCommon.GetProjectActivity(culture, StartDate, EndDate, ProjectUID, ResourceUID, TaskStatus, AssignmentStatus, TaskNameContains, isFromScheduler, currentReportUser));
		}

		/// <summary>
		/// Project and resource dropdowns use the same ReportsCommon lookup with different query
		/// names.
		/// </summary>
		public DataSet GetProjects()
		{
			return DataSetWrap(ReportsCommon.GetProjectDropDown("GET_PROJECTS"));
		}

		public DataSet GetProjectResources()
		{
			return DataSetWrap(ReportsCommon.GetProjectDropDown("GET_PROJECT_RESOURCES"));
		}

		public DataSet GetTaskStatusCodes()
		{
			return DataSetWrap(ReportsCommon.GetTaskStatusCodes());
		}

		public DataSet GetScheduledJobs(string culture, string StartDate, string EndDate, string SessionId, string FarmId, string ScheduleStatus, bool SuppressChildren, string JobName, string JobTypes, string sURLBase, int nUserId, int isAdmin)
		{
			Dictionary<string, object> queryParameters = new Dictionary<string, object>();
			string jobStatuses = "";
			string scheduleStatuses = "";
			if (ScheduleStatus.Contains(xcAdminResources.ALL))
			{
				ScheduleStatus = string.Empty;
			}
			else
			{
				List<string> selectedStatuses = ScheduleStatus.Split(',').ToList();
				string cancellingStatus = "Cancelling";
				string cancelledStatus = "Cancelled";
				foreach (string status in selectedStatuses)
				{
					if (status == xcAdminResources.CancellingJob || status == xcAdminResources.CancelledJob)
					{
						string jobStatus = (status == xcAdminResources.CancellingJob) ? cancellingStatus : cancelledStatus;
						jobStatuses = ((!string.IsNullOrEmpty(jobStatuses)) ? (jobStatuses + "," + jobStatus) : jobStatus);
					}
					else
					{
						scheduleStatuses = ((!string.IsNullOrEmpty(scheduleStatuses)) ? (scheduleStatuses + "," + status) : status);
					}
				}
			}
			queryParameters.Add("@STARTDATE", StartDate);
			queryParameters.Add("@ENDDATE", EndDate);
			queryParameters.Add("@SCHEDSTATUS", scheduleStatuses);
			queryParameters.Add("@JOBSTATUS", jobStatuses);
			// The job name is trimmed and its single quotes doubled before it goes into @JOBNAME.
			queryParameters.Add("@JOBNAME", JobName.Trim().Replace("'", "''"));
			queryParameters.Add("@SUPPRESSCHILD", SuppressChildren);
			queryParameters.Add("@JOBTYPES", JobTypes);
			GetCaller(SessionId);
			DataTable scheduledJobs = ReportsCommon.GetScheduledJobs(culture, nUserId, isFromScheduler, isAdmin, FarmId, sURLBase, queryParameters);
			DataTable dt = new DataTable();
			// dt is filled by AddLinkStringColumn from the query result, sURLBase and SessionId;
			// the source table's rows are then cleared and dt is returned.
			CoreCommon.AddLinkStringColumn(sURLBase, SessionId, ref scheduledJobs, ref dt);
			scheduledJobs.Clear();
			return DataSetWrap(dt);
		}

		public DataSet GetScheduledJobAudit(string culture, string StartDate, string EndDate, int ScheduledJobId, string SessionId)
		{
			GetCaller(SessionId);
			return DataSetWrap(ReportsCommon.GetScheduledJobAudit(culture, StartDate, EndDate, ScheduledJobId, isFromScheduler));
		}

		public DataSet GetServerWmiData()
		{
			return ReportsCommon.GetServerWmiData();
		}

		public DataSet GetScheduleStatusCodes()
		{
			return DataSetWrap(ReportsCommon.GetScheduleStatusCodes());
		}

		public DataSet GetScheduledJobTypes()
		{
			return DataSetWrap(ReportsCommon.GetScheduledJobTypes());
		}

		/// <summary>
		/// Builds the backup dropdown: a Select row with value "-1" first, an optional Now row with
		/// value 0 next, then one row per stored backup with its id as value and its time text as
		/// name. GetBackupsTo includes the Now row, and GetUserRightsChanges treats a ChangesTo of
		/// "0" as the live permissions; GetBackupsFrom omits it, matching ChangesFrom, which is
		/// always loaded as a stored backup.
		/// </summary>
		private DataSet GetBackups(string SiteGuid, string WebGuid, bool addNowRow)
		{
			DataTable availablePermissionsBackups = ReportsCommon.GetAvailablePermissionsBackups(SiteGuid, WebGuid);
			DataTable backupsTable = new DataTable();
			backupsTable.Columns.Add("BACKUPNAME", typeof(string));
			backupsTable.Columns.Add("BACKUPVALUE", typeof(string));
			DataRow backupRow = backupsTable.NewRow();
			backupRow = backupsTable.NewRow();
			backupRow["BACKUPVALUE"] = "-1";
			backupRow["BACKUPNAME"] = xcAdminResources.Select;
			backupsTable.Rows.Add(backupRow);
			if (addNowRow)
			{
				DataRow nowRow = backupsTable.NewRow();
				nowRow = backupsTable.NewRow();
				nowRow["BACKUPVALUE"] = 0;
				nowRow["BACKUPNAME"] = xcAdminResources.Now;
				backupsTable.Rows.Add(nowRow);
			}
			foreach (DataRow row in availablePermissionsBackups.Rows)
			{
				backupRow = backupsTable.NewRow();
				backupRow["BACKUPVALUE"] = row["BackupId"];
				backupRow["BACKUPNAME"] = row["BackupDtTime"].ToString();
				backupsTable.Rows.Add(backupRow);
			}
			return DataSetWrap(backupsTable);
		}

		public DataSet GetBackupsFrom(string SiteGuid, string WebGuid)
		{
			return GetBackups(SiteGuid, WebGuid, addNowRow: false);
		}

		public DataSet GetBackupsTo(string SiteGuid, string WebGuid)
		{
			return GetBackups(SiteGuid, WebGuid, addNowRow: true);
		}

		/// <summary>
		/// The four codes are the option values GetExtremesSiteCollDataSet derives from its usage
		/// codes: AD most active, AA least active, SD largest storage, SA smallest storage.
		/// </summary>
		public DataSet GetTopModes()
		{
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add("sLabel", typeof(string));
			dataTable.Columns.Add("sValue", typeof(string));
			DataRow dataRow = dataTable.NewRow();
			dataRow = dataTable.NewRow();
			dataRow["sLabel"] = xcAdminResources.MostActive;
			dataRow["sValue"] = "AD";
			dataTable.Rows.Add(dataRow);
			dataRow = dataTable.NewRow();
			dataRow["sLabel"] = xcAdminResources.LeastActive;
			dataRow["sValue"] = "AA";
			dataTable.Rows.Add(dataRow);
			dataRow = dataTable.NewRow();
			dataRow["sLabel"] = xcAdminResources.LargestStorage;
			dataRow["sValue"] = "SD";
			dataTable.Rows.Add(dataRow);
			dataRow = dataTable.NewRow();
			dataRow["sLabel"] = xcAdminResources.SmallestStorage;
			dataRow["sValue"] = "SA";
			dataTable.Rows.Add(dataRow);
			return DataSetWrap(dataTable);
		}

		/// <summary>
		/// A null or empty selection is replaced by the farm node with AllChildren set and its
		/// image filled in; the field itself changes, so later reports on this instance use that
		/// farm scope.
		/// </summary>
		public DataSet GetReportSelection()
		{
			if (selection == null)
			{
				selection = new List<PTTreeNode>();
			}
			if (selection.Count == 0)
			{
				PTTreeNode farmNode = SPAccess.getFarmNode();
				farmNode.AllChildren = true;
				farmNode.image = Common.getImagebyType(farmNode.type, HttpContext.Current);
				selection.Add(farmNode);
			}
			return DataSetWrap(ReportsCommon.GetReportSelection(selection));
		}

		/// <summary>
		/// Error log rows come straight from ReportsCommon for the scope and dates.
		/// </summary>
		public DataSet GetErrorLog(string guid, string RootType, string asOfDate, string asOfDateEnd, string SessionId)
		{
			GetCaller(SessionId);
			return DataSetWrap(ReportsCommon.GetErrorLog(guid, RootType, asOfDate, asOfDateEnd, SessionId));
		}

		/// <summary>
		/// CHANGELOG traversal at site level; the operation code doubles as the last attribute, and
		/// the dates, event type and search text are the auxiliary values in that order.
		/// </summary>
		public DataSet GetChangeLog(string guid, string RootType, string asOfDate, string asOfDateEnd, string eventtype, string search, string SessionId)
		{
			GetCaller(SessionId);
			string operation_cd = "CHANGELOG";
			string[] sAttributes = new string[8]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBURL",
				"SITEGUID",
				"WEBGUID",
				operation_cd
			};
			string[] sAxulliary = new string[4]
			{
				asOfDate,
				asOfDateEnd,
				eventtype,
				search
			};
			return Traverse(SPLevel.SITE, operation_cd, sAttributes, sAxulliary, guid, RootType, isCached: false);
		}

		/// <summary>
		/// WEB-level AUDITLOG traversal; readFromArchive is what the traversal receives as its
		/// isCached flag. Under the client object model deleteReport is appended as a ninth
		/// auxiliary value, otherwise eight are sent. FillAnomalousActivityDS calls this method by
		/// reflection and matches its parameter names.
		/// </summary>
		public DataSet GetAuditLog(bool readFromArchive, string guid, string RootType, string webguid, string listguid, string asOfDate, string asOfDateEnd, string user, string eventtype, string search, string itemtype, string SessionId, bool deleteReport)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[9]
			{
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBURL",
				"SITEGUID",
				"WEBGUID",
				"LOGIN",
				"AUDITLOG"
			};
			string[] sAxulliary = new string[8]
			{
				asOfDate,
				asOfDateEnd,
				webguid,
				listguid,
				user,
				eventtype,
				itemtype,
				search
			};
			if (SPAccessC.isClientOM)
			{
				List<string> list = sAxulliary.ToList();
				list.Add(deleteReport.ToString());
				sAxulliary = list.ToArray();
			}
			return Traverse(SPLevel.WEB, "AUDITLOG", sAttributes, sAxulliary, guid, RootType, readFromArchive);
		}

		/// <summary>
		/// LIST-level GETMETADATA traversal with the term, two flags and the search mode as
		/// auxiliary values.
		/// </summary>
		public DataSet GetMetaData(string RootType, string guid, string sessionId, string metaDataTerm, bool showItemCount, bool showItems, string searchBy)
		{
			GetCaller(sessionId);
			string[] sAttributes = new string[15]
			{
				"isAdmin",
				"WAPINIT",
				"SITE",
				"WEB",
				"SITEURL",
				"WEBURL",
				"SITEGUID",
				"WEBGUID",
				"LIST",
				"ITEMUSAGECOUNT",
				"COLUMNNAME",
				"TERMSTORE",
				"TERMGROUP",
				"TERMSET",
				"TERM"
			};
			string[] sAxulliary = new string[4]
			{
				metaDataTerm,
				showItemCount.ToString(),
				showItems.ToString(),
				searchBy
			};
			return Traverse(SPLevel.LIST, "GETMETADATA", sAttributes, sAxulliary, guid, RootType, isCached: false);
		}

		/// <summary>
		/// Runs the SOCIALFEATURESBYUSER traversal and treats the last row of its first table as a
		/// totals row: its five count columns, or empty text for any missing column, are copied
		/// into a one-row SocialActivitySummaryDT table and the row is deleted from the detail
		/// table. The summary table is added after the detail table, and stays empty when there
		/// were no rows.
		/// </summary>
		public DataSet GetSocialFeaturesByUser(string guid, string RootType, string SocialFeaturesList, string asOfDate, string asOfDateEnd, string sUsers, bool IncludeDetails, string SessionId, string sCulture, string userProfilePropertyName, string userProfilePropertyValue, bool isbyItem, string reportType)
		{
			GetCaller(SessionId);
			string[] sAttributes = new string[24]
			{
				"WAPINIT",
				"WEBGUID",
				"WEBURL",
				"WEB",
				"SITEGUID",
				"SITEURL",
				"SITE",
				"LISTNAME",
				"LISTGUID",
				"USERNAME",
				"DISPLAYNAME",
				"DOCNAME",
				"FULLURL",
				"RELATIVEDOCURL",
				"LASTMODIFIED",
				"FEATURETYPE",
				"FEATUREVALUE",
				"ISPRIVATE",
				"TAGSCOUNT",
				"RATINGSCOUNT",
				"COMMENTSCOUNT",
				"STATUSMESSAGECOUNT",
				"USERSCOUNT",
				"LISTURL"
			};
			string[] sAxulliary = new string[8]
			{
				asOfDate,
				asOfDateEnd,
				sUsers,
				userProfilePropertyName,
				userProfilePropertyValue,
				IncludeDetails.ToString(),
				SocialFeaturesList,
				isbyItem.ToString()
			};
			DataSet dataSet = Traverse(SPLevel.WEB, "SOCIALFEATURESBYUSER", sAttributes, sAxulliary, guid, RootType, isCached: false);
			DataTable summaryTable = new DataTable("SocialActivitySummaryDT");
			summaryTable.Columns.Add("COMMENTSCOUNT", typeof(string));
			summaryTable.Columns.Add("RATINGSCOUNT", typeof(string));
			summaryTable.Columns.Add("STATUSMESSAGECOUNT", typeof(string));
			summaryTable.Columns.Add("TAGSCOUNT", typeof(string));
			summaryTable.Columns.Add("USERSCOUNT", typeof(string));
			if (dataSet.Tables != null && dataSet.Tables.Count > 0)
			{
				DataTable detailTable = dataSet.Tables[0];
				if (detailTable.Rows.Count > 0)
				{
					DataRow totalsRow = detailTable.Rows[detailTable.Rows.Count - 1];
					DataRow summaryRow = summaryTable.NewRow();
					summaryRow["COMMENTSCOUNT"] = (detailTable.Columns.Contains("COMMENTSCOUNT") ? totalsRow["COMMENTSCOUNT"].ToString() : string.Empty);
					summaryRow["RATINGSCOUNT"] = (detailTable.Columns.Contains("RATINGSCOUNT") ? totalsRow["RATINGSCOUNT"].ToString() : string.Empty);
					summaryRow["STATUSMESSAGECOUNT"] = (detailTable.Columns.Contains("STATUSMESSAGECOUNT") ? totalsRow["STATUSMESSAGECOUNT"].ToString() : string.Empty);
					summaryRow["TAGSCOUNT"] = (detailTable.Columns.Contains("TAGSCOUNT") ? totalsRow["TAGSCOUNT"].ToString() : string.Empty);
					summaryRow["USERSCOUNT"] = (detailTable.Columns.Contains("USERSCOUNT") ? totalsRow["USERSCOUNT"].ToString() : string.Empty);
					summaryTable.Rows.Add(summaryRow);
					totalsRow.Delete();
				}
			}
			dataSet.Tables.Add(summaryTable);
			return dataSet;
		}

		/// <summary>
		/// Feature filter choices: the keys All, RT, TG, CM and SM are the values, each paired with
		/// its resource label.
		/// </summary>
		public DataSet GetSocialFeaturesByUserChoiceList(string SessionId, string sCulture)
		{
			Dictionary<string, string> featureLabels = new Dictionary<string, string>();
			featureLabels.Add("All", xcAdminResources.ALL);
			featureLabels.Add("RT", xcAdminResources.RATINGS);
			featureLabels.Add("TG", xcAdminResources.TAGS);
			featureLabels.Add("CM", xcAdminResources.COMMENTS);
			featureLabels.Add("SM", xcAdminResources.STATUSMESSAGES);
			DataSet dataSet = new DataSet("dsSocialFeaturesList");
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add("FEATUREVALUE", typeof(string));
			dataTable.Columns.Add("FEATURELABEL", typeof(string));
			foreach (string key in featureLabels.Keys)
			{
				DataRow dataRow = dataTable.NewRow();
				dataRow["FEATUREVALUE"] = key;
				dataRow["FEATURELABEL"] = featureLabels[key];
				dataTable.Rows.Add(dataRow);
			}
			dataSet.Tables.Add(dataTable);
			return dataSet;
		}

		/// <summary>
		/// Wraps a table in a DataSet through ReportsCommon; most table-returning lookups in this
		/// class go through it.
		/// </summary>
		public DataSet DataSetWrap(DataTable dt)
		{
			return ReportsCommon.DataSetWrap(dt);
		}

		/// <summary>
		/// Ignores SessionId and returns an empty string; callers discard the result.
		/// </summary>
		private string GetCaller(string SessionId)
		{
			return "";
		}

		/// <summary>
		/// Feature definitions at site-collection scope when isSiteScope is true and web scope
		/// otherwise, read through the supplied Traverse into a table named Features.
		/// </summary>
		private static DataTable GetFarmFeaturesInternal(bool isSiteScope, bool ShowHidden, Traverse trv, CultureInfo culture)
		{
			SPFeatureScope featureScope = isSiteScope ? SPFeatureScope.Site : SPFeatureScope.Web;
			DataTable dt = new DataTable("Features");
			ReportsCommon.GetFarmFeatureDefinitions(featureScope, culture, ShowHidden, ref dt, trv);
			return dt;
		}

		/// <summary>
		/// Converts one dictionary value to the parameter's type and appends it. Boolean parameters
		/// use GetBool on the value's text, Decimal and Int32 use Convert, a parameter named
		/// limitPermission becomes empty when the PermissionLevels entry equals the Any resource
		/// text ignoring case, a null value becomes empty, and anything else is passed as text. The
		/// type checks come first, so the limitPermission rule applies only to a parameter of
		/// another type. The list is changed in place and also returned.
		/// </summary>
		public static List<object> addEntryToParameterList(ParameterInfo par, string htKey, List<object> al, PropertyDict htParmValues)
		{
			if (par.ParameterType.ToString() == "System.Boolean")
			{
				al.Add(htParmValues[htKey].ToString().GetBool());
			}
			else if (par.ParameterType.ToString() == "System.Decimal")
			{
				al.Add(Convert.ToDecimal(htParmValues[htKey]));
			}
			else if (par.ParameterType.ToString() == "System.Int32")
			{
				al.Add(Convert.ToInt32(htParmValues[htKey]));
			}
			else if (par.Name == "limitPermission" && htParmValues.ContainsKey("PermissionLevels") && htParmValues["PermissionLevels"] != null && htParmValues["PermissionLevels"].ToString().ToUpper() == xcAdminResources.Any.ToUpper())
			{
				al.Add("");
			}
			else if (htParmValues[htKey] == null)
			{
				al.Add("");
			}
			else
			{
				al.Add(htParmValues[htKey].ToString());
			}
			return al;
		}

		/// <summary>
		/// Same type conversions for a single query-string value, without the limitPermission and
		/// null rules.
		/// </summary>
		public static List<object> addQPValueToParameterList(ParameterInfo par, string value, List<object> al)
		{
			if (par.ParameterType.ToString() == "System.Boolean")
			{
				al.Add(value.ToString().GetBool());
			}
			else if (par.ParameterType.ToString() == "System.Decimal")
			{
				al.Add(Convert.ToDecimal(value));
			}
			else if (par.ParameterType.ToString() == "System.Int32")
			{
				al.Add(Convert.ToInt32(value));
			}
			else
			{
				al.Add(value.ToString());
			}
			return al;
		}

		/// <summary>
		/// Runs a stored job by its job code, unpacking job.DatasetMethodParams by position into
		/// the matching report method. Each case first checks the exact parameter count and throws
		/// when it differs; strings are cast directly, so an entry of another type throws
		/// InvalidCastException, and flags are converted with xc2Bool. An unknown job code returns
		/// null.
		/// </summary>
		public DataSet InvokeReportMethod(xcJobDataContract job)
		{
			DataSet result = null;
			switch (job.sJobCode)
			{
			case "GetUserRights":
			{
				// Twenty-five entries: index 23 is the slot of the out HasErrors parameter and is
				// skipped, so index 24 feeds ShowExternalUsersOnly.
				if (job.DatasetMethodParams.Length != 25)
				{
					throw new Exception("Parameters did not match with report method 'GetUserRights'");
				}
				bool HasErrors = false;
				result = GetUserRights((string)job.DatasetMethodParams[0], CoreCommon.xc2Bool(job.DatasetMethodParams[1]), (string)job.DatasetMethodParams[2], (string)job.DatasetMethodParams[3], (string)job.DatasetMethodParams[4], (string)job.DatasetMethodParams[5], (string)job.DatasetMethodParams[6], (string)job.DatasetMethodParams[7], CoreCommon.xc2Bool(job.DatasetMethodParams[8]), CoreCommon.xc2Bool(job.DatasetMethodParams[9]), CoreCommon.xc2Bool(job.DatasetMethodParams[10]), (string)job.DatasetMethodParams[11], CoreCommon.xc2Bool(job.DatasetMethodParams[12]), CoreCommon.xc2Bool(job.DatasetMethodParams[13]), CoreCommon.xc2Bool(job.DatasetMethodParams[14]), (string)job.DatasetMethodParams[15], (string)job.DatasetMethodParams[16], CoreCommon.xc2Bool(job.DatasetMethodParams[17]), (string)job.DatasetMethodParams[18], (string)job.DatasetMethodParams[19], (string)job.DatasetMethodParams[20], (string)job.DatasetMethodParams[21], CoreCommon.xc2Bool(job.DatasetMethodParams[22]), out HasErrors, CoreCommon.xc2Bool(job.DatasetMethodParams[24]));
				break;
			}
			case "GetSPAlerts":
				if (job.DatasetMethodParams.Length != 12)
				{
					throw new Exception("Parameters did not match with report method 'GetSPAlerts'");
				}
				result = GetSPAlerts((string)job.DatasetMethodParams[0], (string)job.DatasetMethodParams[1], (string)job.DatasetMethodParams[2], (string)job.DatasetMethodParams[3], (string)job.DatasetMethodParams[4], (string)job.DatasetMethodParams[5], (string)job.DatasetMethodParams[6], (string)job.DatasetMethodParams[7], (string)job.DatasetMethodParams[8], (string)job.DatasetMethodParams[9], (string)job.DatasetMethodParams[10], (string)job.DatasetMethodParams[11]);
				break;
			case "GetWebParts":
				if (job.DatasetMethodParams.Length != 8)
				{
					throw new Exception("Parameters did not match with report method 'GetWebParts'");
				}
				result = GetWebParts(CoreCommon.xc2Bool(job.DatasetMethodParams[0]), CoreCommon.xc2Bool(job.DatasetMethodParams[1]), CoreCommon.xc2Bool(job.DatasetMethodParams[2]), (string)job.DatasetMethodParams[3], (string)job.DatasetMethodParams[4], (string)job.DatasetMethodParams[5], (string)job.DatasetMethodParams[6], (string)job.DatasetMethodParams[7]);
				break;
			// Twenty-two entries; IncludeSPGroups and IncludeADGroups are fixed to false and index
			// 21 feeds ShowExternalUsersOnly.
			case "GetUserAndGroupRights":
				if (job.DatasetMethodParams.Length != 22)
				{
					throw new Exception("Parameters did not match with report method 'GetUserAndGroupRights'");
				}
				result = GetUserAndGroupRights((string)job.DatasetMethodParams[0], CoreCommon.xc2Bool(job.DatasetMethodParams[1]), (string)job.DatasetMethodParams[2], (string)job.DatasetMethodParams[3], (string)job.DatasetMethodParams[4], (string)job.DatasetMethodParams[5], (string)job.DatasetMethodParams[6], (string)job.DatasetMethodParams[7], CoreCommon.xc2Bool(job.DatasetMethodParams[8]), CoreCommon.xc2Bool(job.DatasetMethodParams[9]), CoreCommon.xc2Bool(job.DatasetMethodParams[10]), (string)job.DatasetMethodParams[11], CoreCommon.xc2Bool(job.DatasetMethodParams[12]), CoreCommon.xc2Bool(job.DatasetMethodParams[13]), CoreCommon.xc2Bool(job.DatasetMethodParams[14]), (string)job.DatasetMethodParams[15], (string)job.DatasetMethodParams[16], CoreCommon.xc2Bool(job.DatasetMethodParams[17]), (string)job.DatasetMethodParams[18], (string)job.DatasetMethodParams[19], (string)job.DatasetMethodParams[20], false, false, CoreCommon.xc2Bool(job.DatasetMethodParams[21]));
				break;
			case "GetListPropertiesReport":
				if (job.DatasetMethodParams.Length != 8)
				{
					throw new Exception("Parameters did not match with report method 'GetListPropertiesReport'");
				}
				result = GetListPropertiesReport((string)job.DatasetMethodParams[0], (string)job.DatasetMethodParams[1], (string)job.DatasetMethodParams[2], CoreCommon.xc2Bool(job.DatasetMethodParams[3]), (string)job.DatasetMethodParams[4], (string)job.DatasetMethodParams[5], CoreCommon.xc2Bool(job.DatasetMethodParams[6]), (string)job.DatasetMethodParams[7]);
				break;
			case "GetUserGroups":
				if (job.DatasetMethodParams.Length != 8)
				{
					throw new Exception("Parameters did not match with report method 'GetUserGroups'");
				}
				result = GetUserGroups((string)job.DatasetMethodParams[0], (string)job.DatasetMethodParams[1], (string)job.DatasetMethodParams[2], (string)job.DatasetMethodParams[3], (string)job.DatasetMethodParams[4], (string)job.DatasetMethodParams[5], (string)job.DatasetMethodParams[6], (string)job.DatasetMethodParams[7]);
				break;
			// The table result is wrapped in a new DataSet, with both group inclusion flags fixed
			// to false.
			case "GetUserToGroupPermissions":
				if (job.DatasetMethodParams.Length != 5)
				{
					throw new Exception("Parameters did not match with report method 'GetUserToGroupPermissions'");
				}
				result = new DataSet();
				result.Tables.Add(GetUserToGroupPermissions((string)job.DatasetMethodParams[0], (string)job.DatasetMethodParams[1], (string)job.DatasetMethodParams[2], (string)job.DatasetMethodParams[3], (string)job.DatasetMethodParams[4], IncludeSPGroups: false, IncludeADGroups: false));
				break;
			case "GetWorkflowAnalysis":
				if (job.DatasetMethodParams.Length != 14)
				{
					throw new Exception("Parameters did not match with report method 'GetWorkflowAnalysis'");
				}
				result = GetWorkflowAnalysis(CoreCommon.xc2Int(job.DatasetMethodParams[0]), CoreCommon.xc2Int(job.DatasetMethodParams[1]), (string)job.DatasetMethodParams[2], (string)job.DatasetMethodParams[3], (string)job.DatasetMethodParams[4], (string)job.DatasetMethodParams[5], CoreCommon.xc2Bool(job.DatasetMethodParams[6]), (string)job.DatasetMethodParams[7], (string)job.DatasetMethodParams[8], CoreCommon.xc2Bool(job.DatasetMethodParams[9]), (string)job.DatasetMethodParams[10], (string)job.DatasetMethodParams[11], CoreCommon.xc2Bool(job.DatasetMethodParams[12]), (string)job.DatasetMethodParams[13]);
				break;
			case "GetContentTypes":
				if (job.DatasetMethodParams.Length != 10)
				{
					throw new Exception("Parameters did not match with report method 'GetContentTypes'");
				}
				result = GetContentTypes((string)job.DatasetMethodParams[0], (string)job.DatasetMethodParams[1], (string)job.DatasetMethodParams[2], (string)job.DatasetMethodParams[3], CoreCommon.xc2Bool(job.DatasetMethodParams[4]), CoreCommon.xc2Bool(job.DatasetMethodParams[5]), CoreCommon.xc2Bool(job.DatasetMethodParams[6]), CoreCommon.xc2Bool(job.DatasetMethodParams[7]), CoreCommon.xc2Bool(job.DatasetMethodParams[8]), (string)job.DatasetMethodParams[9]);
				break;
			// Ten entries; SiteDefinition is always empty for stored jobs.
			case "GetSiteSummary":
				if (job.DatasetMethodParams.Length != 10)
				{
					throw new Exception("Parameters did not match with report method 'GetSiteSummary'");
				}
				result = GetSiteSummary((string)job.DatasetMethodParams[0], (string)job.DatasetMethodParams[1], (string)job.DatasetMethodParams[2], (string)job.DatasetMethodParams[3], CoreCommon.xc2Bool(job.DatasetMethodParams[4]), CoreCommon.xc2Bool(job.DatasetMethodParams[5]), CoreCommon.xc2Bool(job.DatasetMethodParams[6]), (string)job.DatasetMethodParams[7], (string)job.DatasetMethodParams[8], CoreCommon.xc2Bool(job.DatasetMethodParams[9]), string.Empty);
				break;
			case "GetRecBin":
				if (job.DatasetMethodParams.Length != 4)
				{
					throw new Exception("Parameters did not match with report method 'GetRecBin'");
				}
				result = GetRecBin((string)job.DatasetMethodParams[0], (string)job.DatasetMethodParams[1], (string)job.DatasetMethodParams[2], (string)job.DatasetMethodParams[3]);
				break;
			}
			return result;
		}
	}
}
