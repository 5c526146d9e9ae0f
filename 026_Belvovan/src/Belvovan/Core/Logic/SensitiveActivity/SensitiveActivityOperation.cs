/*
 * Gathers sensitive documents and audit activities for each selected tree node by handing the node
 * and a list GUID to Common, then concatenating the per-node results in selection order. The list
 * GUID depends on the node type, so container nodes are queried without a list. The latest scan
 * lookup goes to PIICommon, and per-node progress is traced at verbose level.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using galsaRio.Logic;
using CPCommon= Belvovan.CPCommon;
using Belvovan.Core.Logic.SensitiveActivity.Entities;
using Belvovan.Core.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.SensitiveActivity
{
	public class SensitiveActivityOperation : ISensitiveActivityOperation
	{
		/// <summary>
		/// Controls the verbose traces of both gathering methods; its level comes from the switch
		/// named SensitiveDocumentActivitySwitch in the application configuration.
		/// </summary>
		public static TraceSwitch SDARSwitch = new TraceSwitch("SensitiveDocumentActivitySwitch", "SDAR");
		
		public SensitiveActivityOperation()
		{
		}

		public List<SensitiveAuditActivity> GetSensitiveAuditActivities(DateTime startDate, DateTime endDate, List<PTTreeNode> selection, List<SensitiveDocument> sentivityDocuments)
		{
			List<SensitiveAuditActivity> sensitiveAuditActivities = new List<SensitiveAuditActivity>();

			// An empty list comes back unless start is strictly before end, so equal dates yield
			// nothing.
			if (!IsValidRangeDate(startDate, endDate))
			{
				return sensitiveAuditActivities;
			}
			
			foreach (PTTreeNode selectedItem in selection)
			{
				// Null nodes and nodes without a name are skipped here, whereas
				// GetSensitiveDocuments still queries unnamed nodes.
				if (selectedItem != null && selectedItem.name != null)
				{
					Guid selectedNodeGuid = selectedItem.guid;
					CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Process Audit Activities for: {0}, with GUID: {1}", selectedItem.name, selectedItem.guid), SDARSwitch);

					Guid listGuid = GetListGuid(selectedItem);
					// The caller's document list is passed on unchanged to Common for every node.
					sensitiveAuditActivities.AddRange(Common.GetSensitiveActivities(selectedItem, listGuid, startDate, endDate, sentivityDocuments));
				}
			}

			return sensitiveAuditActivities;
		}

		public List<SensitiveDocument> GetSensitiveDocuments(DateTime startDate, DateTime endDate, List<PTTreeNode> selection)
		{
			List<SensitiveDocument> sensitivityDocuments = new List<SensitiveDocument>();
			
			foreach (PTTreeNode selectedItem in selection)
			{
				// Only the trace depends on the name; each node, named or not, is still queried
				// below with its farm, site and web identifiers, and no date-range check is made
				// in this method.
				if (selectedItem.name != null)
				{
					Guid selectedNodeGuid = selectedItem.guid;
					CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Process Sensitive Documents for: {0}, with GUID: {1}", selectedItem.name, selectedItem.guid), SDARSwitch);
				}

				Guid listGuid = GetListGuid(selectedItem);
				sensitivityDocuments.AddRange(Common.GetSensitiveDocuments(selectedItem, selectedItem.FARMGUID, selectedItem.SITEGUID, selectedItem.WEBGUID, listGuid, startDate, endDate));
			}

			return sensitivityDocuments;
		}

		/// <summary>
		/// Nodes of type FARM, WAP, SITE or WEB get Guid.Empty; any other type string is taken as a
		/// list and its own guid is returned, so a WEB node yields Guid.Empty while other nodes
		/// yield their guid.
		/// </summary>
		private static Guid GetListGuid(PTTreeNode ptTreeNode)
		{
			Guid listGuid = Guid.Empty;

			switch(ptTreeNode.type)
			{
				case "FARM":
				case "WAP":
				case "SITE":
				case "WEB":
					break;
				default:
					listGuid = ptTreeNode.guid;
					break;
			}

			return listGuid;
		}

		public ScanData GetLatestScan(List<PTTreeNode> selection)
		{
			return PIICommon.GetLastScannedDateByNode(selection);
		}

		/// <summary>
		/// Returns true only when StartDate is strictly earlier than EndDate.
		/// </summary>
		private bool IsValidRangeDate(DateTime StartDate, DateTime EndDate)
		{
			bool dateIsOk = true;

			if (StartDate >= EndDate)
			{
				dateIsOk = false;
			}

			return dateIsOk;
		}
	}
}
