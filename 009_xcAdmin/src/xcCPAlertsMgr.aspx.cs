/*
 * An ASP.NET page that serves as the view for a CPAlertsMgrController, which it creates in
 * Page_Init with the master page's ctrlr. Form values (site checkboxes, URL, user picker, event
 * types, scopes) are exposed as properties that find child controls by ID under the two title
 * boxes, and the view raises events that subscribers can handle. Page_Load sets up the master
 * page's schedule and selection tree on the first request and re-attaches button and schedule
 * handlers on every request. Chosen event types are kept in ViewState, updated by the target list
 * box's insert and delete handlers. On the first render, the items named there are moved into the
 * target box.
 */
using System;
using System.Linq;
using System.Security;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Belvovan.CommonCore;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPObjects;
using cpPresenter.IView;
using cpPresenter.Presenter;
using xcAdmin.Logic;
using galsaRio.Logic;

namespace xcAdmin
{
	/// <summary>
	/// Implements the alerts view interface; every form value the interface exposes is read or
	/// written through a child control located by ID at call time.
	/// </summary>
	public class xcCPAlertsMgrEx : xcPage, cpPresenter.IView.ICPAlertsMgrView
	{
		/// <summary>
		/// IDs looked up with FindControlIterative: the source box lists available event types, the
		/// target box holds chosen ones, and the scope box lists item types.
		/// </summary>
		public const string EventsListBoxSource = "eventsListBoxSource";
		public const string EventsListBoxTarget = "eventsListBoxTarget";
		public const string ScopeListBox = "scopeListBox";

		protected RadAjaxLoadingPanel RadAjaxLoadingPanel1;
		protected RadAjaxPanel RadAjaxPanel1;
		protected xcTitleBox titleBoxSiteHeader;
		protected xcTitleBox titleBoxListAndItemHeader;

		protected xcButton btnCancel => Master.btnCancel;
		protected xcButton btnRun => Master.btnRun;
		protected xcButton btnReset => Master.btnReset;

		public xcAdminActions Master => (xcAdminActions)Page.Master;

		/// <summary>
		/// Used as both the browser title and the master page title on the first request.
		/// </summary>
		private string sRealTitle = xcAdminResources.xcCPAlertsMgr;

		#region ICPAlertsMgrView members

		#region Fields

		/// <summary>
		/// Built in Page_Init, before Page_Load reads its TaskName; Run and Validate use its
		/// Model.Data and GetErrors.
		/// </summary>
		private CPAlertsMgrController _controller;
		public event EventHandler Reset;
		public event EventHandler RunAction;
		/// <summary>
		/// Assigned in Page_Load only when a "peopleEditor" control is found; Users returns null
		/// while it is unset.
		/// </summary>
		IxcPeopleEditor objEditor;

		public event EventHandler SelectionAfterLoad;

		/// <summary>
		/// Raised with true from the schedule's parameter callback and with false from the Run
		/// button.
		/// </summary>
		public event EventHandler<ScheduleGetParmsXMLEventArgs> ScheduleGetParmsXML;

		public event EventHandler ScheduleAfterLoad;

		/// <summary>
		/// Null when no start time is picked; btnRun_Click then falls back to a default date.
		/// </summary>
		public DateTime? ScheduleSelectedDate => Master.jobSchedule.txtStartTime.SelectedDate;

		/// <summary>
		/// Breadth-first search without recursion. The current control and each of its direct
		/// children are compared by ID, and children with their own controls are queued. The front
		/// of the queue becomes the next current control. Returns the first match in breadth order,
		/// or null when the subtree holds none.
		/// </summary>
		private static Control FindControlIterative(Control root, string id)
		{
			Control current = root;
			LinkedList<Control> workingList = new LinkedList<Control>();
			while (current != null)
			{
				if (current.ID == id)
					return current;

				foreach (Control control in current.Controls)
				{
					if (control.ID == id)
						return control;

					if (control.HasControls())
						workingList.AddLast(control);
				}

				// An empty queue means every descendant has been examined.
				if (workingList.First == null)
					break;

				// Taking from the front and removing it keeps the queue first-in first-out, which
				// gives the breadth-first order.
				current = workingList.First.Value;
				workingList.Remove(current);
			}
			return null;
		}


		public void SetStatus(string message)
		{
			Master.SetStatus(message);
		}

		public string ActionStatus(ActionDataHolder data)
		{
			return MenuCommon.GetActionStatus(data);
		}
		public String ScheduleParmXml
		{
			set { Master.jobSchedule.parmXML = value; }
			get { return Master.jobSchedule.parmXML; }
		}
		public String SelectionXML
		{
			set { Master.jobSchedule.selectionXML = value; }
			get { return Master.jobSchedule.selectionXML; }
		}
		public String ScheduleFormMaintMode
		{
			get { return Master.jobSchedule.FormMaintMode; }
		}

		public List<PTTreeNode> Selection
		{
			get { return Master.getSelection(); }
		}

		public String SerializeSelection(List<PTTreeNode> selection)
		{
			return Logic.xcSchedule.SerializeSelection(selection);
		}

		public void RefreshSelection(List<PTTreeNode> selection)
		{
			Master.Selection.Refresh(selection);
		}
		#endregion

		#endregion

		#region Page Event Handlers

		/// <summary>
		/// The PreRender handler is attached here so it is in place before the source list box's
		/// own PreRender runs.
		/// </summary>
		protected void Page_Init(object sender, EventArgs e)
		{
			_controller = new CPAlertsMgrController(this, Master.ctrlr);

			_controller.SetAuditSettings += OnSetAuditSettings;

			var scripts = FindControlIterative(titleBoxListAndItemHeader, EventsListBoxSource);
			if (scripts != null)
			{
				((xcListBox)scripts).PreRender += EventsListBoxSourcePreRender;
			}
		}

		/// <summary>
		/// Only on the first request, moves items whose values appear in SelectedEventTypes from
		/// the source box to the target box. This makes the stored choices show as selected.
		/// </summary>
		private void EventsListBoxSourcePreRender(object sender, EventArgs e)
		{
			if (!IsPostBack && SelectedEventTypes != null)
			{
				if (SelectedEventTypes.Count > 0)
					TranferRadListBoxItems(EventsListBoxSource, EventsListBoxTarget, SelectedEventTypes);
			}
		}

		/// <summary>
		/// Shows the report panel with empty results and refreshes the master's update panel before
		/// showing run results.
		/// </summary>
		private void OnSetAuditSettings(object sender, System.EventArgs e)
		{
			Master.panelReport.Visible = true;
			Master.ResultsLiteral.Text = "";
			Master.updframe.Update();
			Master.showRunResults();
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			MenuCommon.PageLoad(this, false);

			SubscribeToDatabindEvents();

			// One-time setup of the master page: scheduling in "Alert" mode with job code "ALERT",
			// a site-mode selection tree, and the help link.
			if (!IsPostBack)
			{
				Master.GetNewTaskID();
				Title = sRealTitle;
				Master.SetTitle(sRealTitle);
				Master.btnXml.Visible = false;
				Master.isSchedulingAvailable = true;
				Master.enforcePolicy = true;
				Master.jobSchedule.AllowMinutesForSchedule = true;
				Master.jobSchedule.ParentActionMode = "Alert";
				Master.jobSchedule.sJobCode = "ALERT";
				Master.pnlPicker.Visible = false;
				Master.Selection.TreeBuilder.QuickSearch.SetMode("SITE");
				Master.Selection.TreeBuilder.trvTB.Mode = "SITE";
				Master.HelpLink = Resources.Help.SetAlerts;
				Master.runTimer = true;
				btnCancel.Visible = false;
				btnReset.CausesValidation = false;
				Properties["TaskName"] = Request.QueryString["TASK"];
				// Falls back to "SetCollection" when the query string has no TASK or the
				// controller's TaskName is empty.
				if (Properties["TaskName"] == null || _controller.TaskName == "")
				{
					Properties["TaskName"] = "SetCollection";
				}

				Master.panelReport.Visible = false;
				Master.btnXml.Visible = false;
				Master.ToggleToolbar("itemSelection");
			}

			// Handlers are attached on every request because the page object, and its event
			// subscriptions, are rebuilt for each request.
			btnCancel.Click += btnCancel_Click;
			btnReset.Click += btnReset_Click;
			btnRun.Click += btnRun_Click;

			// The people editor is limited to one account, allows an empty value and has its own
			// validator turned off; Validate checks isValidated instead.
			var _peopleEditor = FindControlIterative(titleBoxListAndItemHeader, "peopleEditor");
			if (_peopleEditor != null)
			{
				var peopleControl = _peopleEditor as PeopleEditorControl;
				objEditor = peopleControl.pplEditor;
				objEditor.SetAllowEmpty(true);
				objEditor.SetMultiSelect(false);
				objEditor.SetMaximumEntities(1);
				((WebControl)objEditor).Width = Unit.Pixel(268);
				peopleControl.MultiSelect = false;
				// A Users query-string value prefills the editor only on the first request, so it
				// does not overwrite postback input.
				if (Request.QueryString["Users"] != null && !IsPostBack)
				{
					string users = Request.QueryString["Users"];
					objEditor.SetCommaSeparatedAccounts(users);
				}
				objEditor.SetValidatorEnabled(false);
			}

			// On postbacks, registers a __REQUESTDIGEST hidden field filled under elevated
			// privileges. Any exception is swallowed, so the page still loads without the field.
			if (IsPostBack)
			{
				try
				{
					xcSecurity.RunWithElevatedPrivileges(() =>
					{
						Page.ClientScript.RegisterHiddenField("__REQUESTDIGEST", SPAccessA.GetFormDigestString());

					});
				}
				catch
				{
				}
			}

			Master.jobSchedule.AfterLoad += jobSchedule_AfterLoad;
			Master.jobSchedule.getParmsXML += jobSchedule_getParmsXML;

			Master.Selection.AfterLoad += Selection_AfterLoad;
		}

		/// <summary>
		/// After the source box binds, each item value is parsed case-insensitively as xcAlertType
		/// and mapped back to its key in AlertTypesToAuditEventTypesMap. The text then comes from
		/// resource "SPAuditEventType_" plus that key. For key K, the resource is
		/// "SPAuditEventType_K". First throws if no entry maps to the type, and Enum.Parse throws
		/// if the value is not a member name.
		/// </summary>
		private void SubscribeToDatabindEvents()
		{
			var allScopesControl = FindControlIterative(titleBoxListAndItemHeader, EventsListBoxSource);
			if (allScopesControl != null)
			{
				((RadListBox)allScopesControl).DataBound += (s, e) =>
				{
					foreach (RadListBoxItem rli in ((RadListBox)s).Items)
					{
						var day = CoreCommon.AlertTypesToAuditEventTypesMap.First(kvp => kvp.Value == (xcAlertType)Enum.Parse(typeof(xcAlertType), rli.Value, true)).Key;
						string itemText = $"SPAuditEventType_{day}";
						rli.Text = xcAdminResources.ResourceManager.GetString(itemText, CultureInfo.CurrentCulture);
					}
				};
			}
		}

		/// <summary>
		/// Forwards the selection tree's AfterLoad to view subscribers with this page as sender.
		/// </summary>
		protected void Selection_AfterLoad(object sender, EventArgs e)
		{
			var handler = SelectionAfterLoad;
			if (handler != null) handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Schedule parameter callback. It fails early if the schedule form is invalid. Otherwise
		/// it raises ScheduleGetParmsXML(true) so parameters can be gathered, then sets isGood from
		/// Validate.
		/// </summary>
		protected void jobSchedule_getParmsXML(object sender, scheduleEventArgs e)
		{
			if (!Master.scheduleControl.ValidateForm())
			{
				e.isGood = false;
				return;
			}

			var handler = ScheduleGetParmsXML;
			if (handler != null) handler(this, new ScheduleGetParmsXMLEventArgs(true));

			if (Validate())
			{
				e.isGood = true;
			}
			else e.isGood = false;
		}

		protected void jobSchedule_AfterLoad(object sender, EventArgs e)
		{
			var handler = ScheduleAfterLoad;
			if (handler != null) handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// The order matters: generic master validation first, then the parameter event, then
		/// Validate, and only then the immediate alert run.
		/// </summary>
		protected void btnRun_Click(object sender, EventArgs e)
		{
			if (!Master.GenericallyValidated)
				return;

			var handler = ScheduleGetParmsXML;
			if (handler != null) handler(this, new ScheduleGetParmsXMLEventArgs(false));
			if (!Validate())
				return;

			// Default start is ten days before now: at 9:00 on day D it becomes 9:00 on day D-10.
			DateTime startDay = DateTime.Now.AddDays(-10);

			if (ScheduleSelectedDate != null)
				startDay = ScheduleSelectedDate.Value;

			Master.ResultsLiteral.Text = Logic.xcSchedule.ProcessAlertsNow(Master.Selection.SelectionList, _controller.Model.Data, startDay);
			Master.updframe.Update();
			Master.ToggleReport(string.Empty, true);
		}

		/// <summary>
		/// Moves every target item back to the source (a null list means all) and clears selections
		/// in all three boxes. It also empties the target, raises Reset, shows Run again and hides
		/// the report.
		/// </summary>
		protected void btnReset_Click(object sender, EventArgs e)
		{
			TranferRadListBoxItems(EventsListBoxTarget, EventsListBoxSource, null);
			string[] rbIDs = { EventsListBoxSource, EventsListBoxTarget, ScopeListBox };
			foreach (string s in rbIDs)
			{
				var checkBox = FindControlIterative(titleBoxListAndItemHeader, s);
				if (checkBox != null)
				{
					var rlb = checkBox as RadListBox;
					rlb.ClearSelection();
					if (s == EventsListBoxTarget)
						rlb.Items.Clear();
				}
			}

			var handler = Reset;
			if (handler != null) handler(this, EventArgs.Empty);

			btnRun.Visible = true;
			Master.ToggleReport(string.Empty, false);

		}

		protected void btnCancel_Click(object sender, EventArgs e)
		{
		}

		protected void btnHide_Click(object sender, EventArgs e)
		{
			Master.ToggleReport(string.Empty, false);
		}

		/// <summary>
		/// Adds only values not already stored. With stored [A] and inserted [A, B], only B is
		/// added, so this path adds no duplicates.
		/// </summary>
		protected void EventsListBoxTarget_Inserted(object sender, RadListBoxEventArgs e)
		{
			var sourceListBoxItims = e.Items.Cast<RadListBoxItem>().Select(i => i.Value).ToList();

			var newlySelectedItems = sourceListBoxItims.Except(SelectedEventTypes);

			SelectedEventTypes.AddRange(newlySelectedItems);
		}

		/// <summary>
		/// Removes one stored occurrence of each deleted value; values that were never stored are
		/// ignored by List.Remove.
		/// </summary>
		protected void EventsListBoxTarget_Deleted(object sender, RadListBoxEventArgs e)
		{
			var sourceListBoxItims = e.Items.Cast<RadListBoxItem>().Select(i => i.Value).ToList();

			sourceListBoxItims.ForEach(i => SelectedEventTypes.Remove(i));
		}

		/// <summary>
		/// Merges controller errors with a people-editor error. GetErrors may return null, so a
		/// list is created only when the editor also fails. On any error the messages go to
		/// AlertMsgs, SetAlertProperties receives a null control, and false is returned.
		/// </summary>
		public bool Validate()
		{
			WebControl ctrl = null;

			List<string> errorItems = _controller.GetErrors();

			if (!objEditor.isValidated)
			{
				if (errorItems == null)
				{
					errorItems = new List<string>();
				}

				errorItems.Add(xcAdminResources.NoMatchingUserFound);
				// Refreshes the people editor's update panel so it is redrawn on this async
				// postback.
				var _peopleEditor = FindControlIterative(titleBoxListAndItemHeader, "updtPanelPeeps");
				if (_peopleEditor != null)
				{
					var updtPanelPeople = _peopleEditor as UpdatePanel;
					updtPanelPeople?.Update();
				}
			}

			if (errorItems != null && errorItems.Count > 0)
			{
				AlertMsgs.AddRange(errorItems);
				if (AlertMsgs.Count > 0)
				{
					SetAlertProperties(btnRun, Master.updButtons, ctrl);
					return false;
				}
			}

			return true;
		}

		#endregion

		#region ICPAlertsMgrView members

		public string ViewGuid => Actions.GetGuid(this);
		public string RootType => Actions.GetRootType(this);

		/// <summary>
		/// The getter reports false and the setter does nothing when the checkbox is not found;
		/// SiteDeleted below behaves the same way.
		/// </summary>
		public bool SiteAdded
		{
			get
			{
				var checkBox = FindControlIterative(titleBoxSiteHeader, "chckSiteAdded");
				return checkBox != null && ((CheckBox)checkBox).Checked;
			}

			set
			{
				var checkBox = FindControlIterative(titleBoxSiteHeader, "chckSiteAdded");
				if (checkBox != null)
					((CheckBox)checkBox).Checked = value;
			}
		}

		public bool SiteDeleted
		{
			get
			{
				var checkBox = FindControlIterative(titleBoxSiteHeader, "chckSiteDeleted");
				return checkBox != null && ((CheckBox)checkBox).Checked;
			}

			set
			{
				var checkBox = FindControlIterative(titleBoxSiteHeader, "chckSiteDeleted");
				if (checkBox != null)
					((CheckBox)checkBox).Checked = value;
			}
		}

		/// <summary>
		/// Returns null without an editor; the setter ignores null values and a missing editor.
		/// </summary>
		public List<CPUserEntity> Users
		{
			get
			{
				if (objEditor != null)
				{
					return objEditor.GetCPEntities(false, false);
				}
				return null;
			}

			set
			{
				if (objEditor != null && (value != null))
				{
					objEditor.UpdateUsers(value);
				}
			}
		}
		/// <summary>
		/// Returns null rather than an empty string when the URL text box is not found.
		/// </summary>
		public string Url
		{
			get
			{
				var txtBox = FindControlIterative(titleBoxListAndItemHeader, "urlTextBox");
				return (txtBox != null) ? ((TextBox)txtBox).Text : null;
			}
			set
			{
				var txtBox = FindControlIterative(titleBoxListAndItemHeader, "urlTextBox");
				if (txtBox != null)
					((TextBox)txtBox).Text = value;
			}
		}
		/// <summary>
		/// Creates the list in ViewState on first access, so callers can change the returned list
		/// in place and the change persists across postbacks.
		/// </summary>
		public List<string> SelectedEventTypes
		{
			get
			{
				if (ViewState["SelectedEventTypes"] == null)
				{
					ViewState["SelectedEventTypes"] = new List<string>();
				}
				
				return (List<string>) ViewState["SelectedEventTypes"];
			}
			set
			{
				ViewState["SelectedEventTypes"] = value;
			}
		}
		/// <summary>
		/// Compares scopes by item Text. The result is [ALL] when ALL is selected or when every
		/// unselected item is ALL. For items ALL, Lists and Items with Lists and Items selected,
		/// the unselected set is {ALL}, so [ALL] is returned. With nothing selected, an empty list
		/// is returned. ToDictionary throws if two items share a Value.
		/// </summary>
		public List<string> SelectedItemTypes
		{
			get
			{
				var allScopesControl = FindControlIterative(titleBoxListAndItemHeader, ScopeListBox);
				var allScopesListBox = allScopesControl as RadListBox;
				if (allScopesControl != null)
				{
					var allScopes = allScopesListBox.Items.Cast<RadListBoxItem>().ToDictionary(k => k.Value, v => v.Text);
					var selectedScopes = allScopesListBox.SelectedItems.Cast<RadListBoxItem>().Select(i => i.Text).ToList();
					if (selectedScopes.Contains(xcAdminResources.ALL) ||
						allScopes.Values.Except(selectedScopes).All(i => i == xcAdminResources.ALL))
					{
						return new List<string> { xcAdminResources.ALL };
					}

					return selectedScopes;
				}

				return null;
			}
			// Only selects items whose Text is in the given list; items already selected stay
			// selected.
			set
			{
				var allScopesControl = FindControlIterative(titleBoxListAndItemHeader, ScopeListBox);
				var allScopesListBox = allScopesControl as RadListBox;

				if (allScopesControl != null)
				{
					foreach (var allScopeListBoxItem in allScopesListBox.Items.Cast<RadListBoxItem>())
					{
						if (value.Contains(allScopeListBoxItem.Text))
						{
							allScopeListBoxItem.Selected = true;
						}
					}
				}
			}
		}
		/// <summary>
		/// The key is bound as the item value so the DataBound handler can parse it as xcAlertType;
		/// the bound text is then replaced from resources.
		/// </summary>
		public void SetEventTypes(Dictionary<xcAlertType, string> value)
		{
			var itemsListBox = FindControlIterative(titleBoxListAndItemHeader, EventsListBoxSource) as RadListBox;
			if (itemsListBox != null)
			{
				itemsListBox.Items.Clear();
				itemsListBox.DataSource = value;
				itemsListBox.DataKeyField = "Key";
				itemsListBox.DataValueField = "Key";
				itemsListBox.DataTextField = "Value";
				itemsListBox.DataBind();
			}
		}

		/// <summary>
		/// The first item is preselected after binding.
		/// </summary>
		public void SetItemTypes(Dictionary<string, string> value)
		{
			var itemsListBox = FindControlIterative(titleBoxListAndItemHeader, ScopeListBox) as RadListBox;
			if (itemsListBox != null)
			{
				itemsListBox.Items.Clear();
				itemsListBox.DataSource = value;
				itemsListBox.DataKeyField = "Key";
				itemsListBox.DataTextField = "Value";
				itemsListBox.DataBind();
				itemsListBox.SelectedIndex = 0;
			}
		}

		#endregion

		/// <summary>
		/// A null or empty list transfers every source item; otherwise only items whose Value is
		/// listed are moved. Both IDs must resolve, and the casts throw if either control is not a
		/// RadListBox. Transfer is called on the source box when its TransferToID is set, and
		/// otherwise on the target box.
		/// </summary>
		private void TranferRadListBoxItems(string sourceId, string targetId, List<string> itemsToTranfer)
		{
			var sourceItemsControl = (RadListBox)FindControlIterative(titleBoxListAndItemHeader, sourceId);
			var targetItemsControl = (RadListBox)FindControlIterative(titleBoxListAndItemHeader, targetId);
			if (sourceItemsControl != null && targetItemsControl != null)
			{
				var tranfer = new List<RadListBoxItem>();

				if (itemsToTranfer == null || itemsToTranfer.Count <= 0)
				{
					tranfer.AddRange(sourceItemsControl.Items);
				}
				else if (sourceItemsControl.Items != null && sourceItemsControl.Items.Count > 0)
				{
					foreach (RadListBoxItem sourceItemsControlItem in sourceItemsControl.Items)
					{
						if (itemsToTranfer.Contains(sourceItemsControlItem.Value))
						{
							tranfer.Add(sourceItemsControlItem);
						}
					}
				}

				if (tranfer != null && tranfer.Count > 0)
				{
					if (!string.IsNullOrEmpty(sourceItemsControl.TransferToID))
					{
						sourceItemsControl.Transfer(tranfer, sourceItemsControl, targetItemsControl);
					}
					else
					{
						targetItemsControl.Transfer(tranfer, sourceItemsControl, targetItemsControl);
					}
				}
			}
		}

		/// <summary>
		/// Maps the interface's Init and Load events onto the page's own lifecycle events, so
		/// subscribers are called during the page's Init and Load phases.
		/// </summary>
		event EventHandler cpPresenter.IView.IView.Init
		{
			add { Init += value; }
			remove { Init -= value; }
		}

		event EventHandler cpPresenter.IView.IView.Load
		{
			add { Load += value; }
			remove { Load -= value; }
		}

		bool cpPresenter.IView.IView.IsPostBack
		{
			get { return IsPostBack; }
		}

		bool cpPresenter.IView.IView.IsValid
		{
			get { return IsValid; }
		}
    }
}
