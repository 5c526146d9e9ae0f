using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Belvovan.AdminBridge.Logic.Bridge;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.Core.Logic.DataContract;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Lib;
using cpPresenter.Presenter;
using cpPresenter.Services;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using quaveRex.Logic.CommonProcessing;
using xcAdmin.Services;
using galsaRio.Logic;
using galsaRio.Reports;
using Telerik.Reporting;

namespace xcAdmin.Logic
{
    /// <summary>
    /// Holds the whole state of one report run; the public fields are read and written directly by
    /// callers and by the methods below, so most methods depend on fields set by earlier calls.
    /// Dispose releases only rptSrvc.
    /// </summary>
    public class xcReportData : IDisposable
    {
        private bool disposed = false;
        /// <summary>
        /// When true, FilterDataTable cuts the two large tables it knows into pages;
        /// CreateReportInstanceSource turns it off for scheduled runs so those render every row.
        /// </summary>
        public bool reportPaging = false;
        /// <summary>
        /// One-based page number read by FilterDataTable: page 1 skips no rows, and page 2 skips
        /// the first 250.
        /// </summary>
        public int reportPageCounter = 0;
        /// <summary>
        /// Written by FilterDataTable as the page count of the table it last paged, e.g. 600 rows
        /// at 250 per page gives 3.
        /// </summary>
        public int reportTotalPages = 0;
        public string reportName;
        public string reportFileName;
        /// <summary>
        /// Set by either parameter reader when a kept parameter has ControlType UserPicker; never
        /// reset here, so it stays true once set.
        /// </summary>
        public bool containsUserPicker = false;
        /// <summary>
        /// Set when a kept parameter is named AsOfLabel; GetDDvalue writes the AsOfDate display
        /// text into htParmValues["AsOfLabel"] only while this is true.
        /// </summary>
        public bool containsAsOfLabel = false;
        public bool passAsOfLabel = false;
        public string sCurrentUser;
        public int nUserId;
        public bool isFarmAdmin = false;
        public int nOffsetDays = 0;
        /// <summary>
        /// Raised by fillDataSets or PostProcessDataSets when any filled set reports bTooManyRows;
        /// nothing in this class lowers it again.
        /// </summary>
        public bool reportLimitError = false;
        /// <summary>
        /// Raised by fillDataSets when a set filled there reports bProcessedWithErrors.
        /// </summary>
        public bool reportProcessedWithErrors = false;
        /// <summary>
        /// When true, the next fillDataSets first drops the result sets (keeping parameter sets),
        /// forces a collection and resets this flag, so the sets are queried again.
        /// </summary>
        public bool needDSClear = false;
        public bool hasAdvancedPanel = false;
        private bool initialized;
        /// <summary>
        /// A job run asynchronously for this report; when it is set and has a TaskID,
        /// isThereDataSets loads xcSets from the data stored for that task, and RunningAync can
        /// return true.
        /// </summary>
        public xcJobDataContract job4Async;
        public AsyncJobDelegate AsyncJobObject;
        /// <summary>
        /// One prepared instance per sub-report of the current Telerik report, matched by
        /// reportName when a sub-report raises NeedDataSource; CreateReportInstanceSource rebuilds
        /// the list.
        /// </summary>
        public List<xcReportData> TelerikSubReports = new List<xcReportData>();

        /// <summary>
        /// Parameters of the loaded report in display order, after entries not meant for the
        /// running version have been removed.
        /// </summary>
        public List<xcParameterInfo> xcParms = new List<xcParameterInfo>();
        /// <summary>
        /// Parameter values keyed by parameter name, plus extra keys such as colours,
        /// RootType/RootGuid, isCached and DrillAsNew. ReconcileParmsAndHash makes sure every
        /// parameter has a key here.
        /// </summary>
        public PropertyDict htParmValues = new PropertyDict();
        /// <summary>
        /// Data sets the report needs, each with its method name and query parameter names and
        /// values; each identify call appends to this list.
        /// </summary>
        public List<xcRequiredSet> xcNeededSets = new List<xcRequiredSet>();
        /// <summary>
        /// Data sets filled so far. fillDataSet and fillDataSets skip names already present here,
        /// so it also works as the cache of query results.
        /// </summary>
        public List<xcPopulatedDataSet> xcSets = new List<xcPopulatedDataSet>();
        /// <summary>
        /// Names of data sets that feed parameter controls. fillDataSets does not fill them, and
        /// the exports and ClearReportDataSets pass this list to IsReportResultDS to tell them
        /// apart from result sets.
        /// </summary>
        public List<string> ParameterDatasets = new List<string>();

        public string sCulture = "";
        public string reportTitle = "";
        /// <summary>
        /// Root scope for the report, written by PopulateTypeAndGuid and used by
        /// ReconcileParmsAndHash as the RootGuid and RootType parameter defaults.
        /// </summary>
        public string sRootGuid = "";
        public string sRootType = "";
        public string sURLbase = "";
        public bool bIsMossInstalled = true;
        /// <summary>
        /// Carries the selection (tree nodes in scope), TaskID, isFromScheduler and sCurrentUser
        /// that the fill methods pass on; it is disposed together with this object.
        /// </summary>
        public xcAdmin.Reports.xcReportSrvc rptSrvc = new xcAdmin.Reports.xcReportSrvc();
        /// <summary>
        /// Taken from the ReportSelectSettings block of ReportExtra.xml for this report; when
        /// several blocks match, the last one read wins.
        /// </summary>
        public string sSelectDSName = "";
        public string sSelectScope = "";
        public string sDTKey = "";
        /// <summary>
        /// From ReportRunByHierarchySettings. A non-empty fromScope makes CheckJobForMultiProcess
        /// split the job, and toScope picks the traversal level.
        /// </summary>
        public string fromScope = "";
        public string toScope = "";

        /// <summary>
        /// Captured from HttpContext.Current by PreProcessReport and PreProcessTelerikSubReport and
        /// exposed through the context property.
        /// </summary>
        public HttpContext m_Context;

        /// <summary>
        /// Signature used by AsyncJobObject to hand a job contract over for execution, with an
        /// async flag, a token and a service URL.
        /// </summary>
        public delegate void AsyncJobDelegate(xcJobDataContract job, bool async, string token, string serviceurl);

        public HttpContext context
        {
            get
            {
                return m_Context;
            }
        }

        /// <summary>
        /// Trace switch named "Scheduling", used by FillDataSetsMF for its verbose and error
        /// traces.
        /// </summary>
        public static TraceSwitch SchedulingSwitch = new TraceSwitch("Scheduling", "Scheduling switch");

        /// <summary>
        /// The disposed flag makes repeated calls no-ops; rptSrvc is disposed only on the cleanAll
        /// path.
        /// </summary>
        protected virtual void Dispose(bool cleanAll)
        {
            if (!disposed)
            {
                if (cleanAll)
                {
                    rptSrvc.Dispose();
                }
                disposed = true;
            }
        }



        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already released rptSrvc, so finalization is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Builds xcParms from an .rdlc document: the parameter names, prompts, types, Hidden and
        /// AllowBlank come from the report's ReportParameter elements, and the layout, control
        /// type, resources and dependents come from the ReportExtra element whose ReportName equals
        /// reportName. It also records the select, advanced-panel and run-by-hierarchy settings for
        /// the report.
        /// </summary>
        public void readReportParameters(XDocument reportDoc, XDocument reportExt, string reportName)
        {
            string resourceValue = "";
            // The root element's namespace wrapped in braces lets later lookups build expanded
            // names such as "{ns}ReportParameter"; with no namespace the prefix becomes empty so
            // plain names are used.
            string xname = "{" + ((XElement)reportDoc.FirstNode).Name.NamespaceName + "}";
            if (xname == "{}")
                xname = "";

            List<xcParameterInfo> paramsToBeRemoved = new List<xcParameterInfo>();
            // Each settings query matches a block to the report through the ReportName attribute
            // of its nearest ReportExtra ancestor (Ancestors lists the closest first). Every block
            // must sit inside a ReportExtra, or ElementAt(0) throws. SelectDataSetName and
            // SelectScope must both be present, since .Value on a missing element throws.
            var xrepSettings = from re in reportExt.Descendants("ReportSelectSettings")
                               where re.Ancestors("ReportExtra").ElementAt(0).Attribute("ReportName").Value == reportName
                               select new xcReportSettingsInfo
                               {
                                   setName = re.Element("SelectDataSetName").Value,
                                   selectScope = re.Element("SelectScope").Value
                               };
            // When several blocks match, each one overwrites the fields, so the last one in
            // document order wins; with none, the fields keep their earlier values.
            foreach (var setting in xrepSettings)
            {
                sSelectDSName = setting.setName;
                sSelectScope = setting.selectScope;
            }
            // GetBool falls back to false when AdvancedPanel cannot be read as a boolean.
            var xrepPanels = from re in reportExt.Descendants("AdvancedSettings")
                             where re.Ancestors("ReportExtra").ElementAt(0).Attribute("ReportName").Value == reportName
                             select new xcReportPanelInfo
                             {
                                 hasAdvancedPanel = re.GetBool("AdvancedPanel", false)
                             };
            foreach (var opt in xrepPanels)
            {
                hasAdvancedPanel = opt.hasAdvancedPanel;
            }
            var xrepRBHS = from re in reportExt.Descendants("ReportRunByHierarchySettings")
                           where re.Ancestors("ReportExtra").ElementAt(0).Attribute("ReportName").Value == reportName
                           select new xcReportRBHSettings
                           {
                               fromScope = re.Element("FromScope").Value,
                               toScope = re.Element("ToScope").Value
                           };
            foreach (var setting in xrepRBHS)
            {
                fromScope = setting.fromScope;
                toScope = setting.toScope;
            }
            // This report's ReportExtra parameter entries; the join below enumerates this query
            // once when xcParms is filled.
            var xrepParms = from r in reportExt.Descendants("ReportParameter")
                            where r.Ancestors("ReportExtra").ElementAt(0).Attribute("ReportName").Value == reportName
                            select r;

            // Left outer join on case-insensitive names. A report parameter without an extra entry
            // gets a made-up entry with DisplayOrder 100, so it keeps every layout default and
            // sorts after entries with lower orders. OrderBy is stable, so equal orders keep
            // document order: with parameters A, B, C, and extras giving C order 1 and A order
            // 200, the result is C, B, A. A matched extra entry must have a DisplayOrder element,
            // because the int cast throws without one. ChoiceList "Yes,No" becomes two entries
            // that are later translated.
            var xparms =
                (from p in reportDoc.Descendants(xname + "ReportParameter")
                 join attr in xrepParms on p.Attribute("Name").Value.ToLower() equals attr.Attribute("Name").Value.ToLower()
                 into reportParamsGroup
                 from y in reportParamsGroup.DefaultIfEmpty(new XElement("ReportParameter",
                     new XAttribute("Name", p.Attribute("Name").Value.ToLower()),
                     new XElement("DisplayOrder", 100)))
                 select new { p, y })
                 .OrderBy(re => (int)re.y.Element("DisplayOrder")).Select(a => new xcParameterInfo
                 {
                     sName = a.p.Attribute("Name").Value,
                     sVersions = a.y.Attribute2ListOfInts("Versions"),
                     sPrompt = a.p.CheckAndReturnString(xname, "Prompt", ""),
                     sDataType = a.p.CheckAndReturnString(xname, "DataType", "String"),
                     bHidden = a.p.GetBool(xname, "Hidden", false),
                     bAllowBlank = a.p.GetBool(xname, "AllowBlank", true),
                     sControlType = a.y.CheckAndReturnString("ControlType", ""),
                     sControlOption = a.y.CheckAndReturnString("ControlOption", ""),
                     sResourceName = a.y.CheckAndReturnString("ResourceName", "Prompt"),
                     sValidationType = a.y.CheckAndReturnString("Validation", ""),
                     sLabelColumn = a.y.CheckAndReturnString("LabelColumn", "0"),
                     sControlColumn = a.y.CheckAndReturnString("ControlColumn", "0"),
                     sRow = a.y.CheckAndReturnString("Row", "0"),
                     sLabelWidth = a.y.CheckAndReturnString("LabelWidth", "0"),
                     sControlWidth = a.y.CheckAndReturnString("ControlWidth", "0"),
                     sControlHeight = a.y.CheckAndReturnString("ControlHeight", "0"),
                     sVerticalAlignment = a.y.AttributeToVAlignment("VerticalAlignment"),
                     sHelpResourceName = a.y.CheckAndReturnString("HelpResourceName", ""),
                     hasDependents = a.y.GetBool("HasDependents", false),
                     inAdvancedPanel = a.y.GetBool("InAdvancedPanel", false),
                     choiceList = a.y.CheckAndReturnString("ChoiceList", string.Empty) == string.Empty ? null : new List<string>(a.y.CheckAndReturnString("ChoiceList", string.Empty).Split(',')),
                     hiddenForHosted = a.y.GetBool("HiddenForHosted", false),
                     sLabelOrientation = a.y.CheckAndReturnString("LabelOrientation", "Left")
                 });

            // The query runs here and its results are appended to whatever xcParms already holds.
            this.xcParms.AddRange(xparms);
            // Entries are collected in paramsToBeRemoved and removed after the loop, because
            // removing from xcParms while it is being enumerated would throw.
            foreach (var xpi in xcParms)
            {
                // A null Versions list means the parameter applies to every version; a list
                // without VersionCompatible.VersionNumber drops it, and the rest of the processing
                // is skipped for it.
                if (xpi.sVersions != null && !xpi.sVersions.Contains(VersionCompatible.VersionNumber))
                {
                    paramsToBeRemoved.Add(xpi);
                }
                else
                {
                    if (xpi.sControlType == "UserPicker")
                    {
                        this.containsUserPicker = true;
                    }
                    if (xpi.sName == "AsOfLabel")
                    {
                        this.containsAsOfLabel = true;
                    }

                    // "Prompt" is the default resource name and means "keep the prompt from the
                    // report"; any other name replaces the prompt, but only when the lookup
                    // returns text.
                    if (xpi.sResourceName != "Prompt")
                    {
                        resourceValue = GetResource(xpi.sResourceName);
                        if (!String.IsNullOrEmpty(resourceValue))
                            xpi.sPrompt = resourceValue;
                    }

                    int i;
                    // Each choice is treated as a resource key and replaced by the lookup result
                    // in place; a key without a resource leaves whatever ResourceManager.GetString
                    // returns for it.
                    if (xpi.choiceList != null && xpi.choiceList.Count > 0)
                    {
                        for (i = 0; i < xpi.choiceList.Count; i++)
                        {
                            xpi.choiceList[i] = GetResource(xpi.choiceList[i]);
                        }
                    }

                    // List controls take their data set from the DataSetReference inside the
                    // parameter, matched by the name of the nearest ReportParameter ancestor. If
                    // several exist, the last one wins; a missing ValueField or LabelField becomes
                    // "novalue" or "nolabel".
                    if (xpi.sControlType == "DropDown" || xpi.sControlType == "ComboBox" || xpi.sControlType == "MultiSelectListBox")
                    {
                        // The outer join above has already run during AddRange, so reusing this
                        // variable does not change xcParms.
                        xrepParms =
                            from q in reportDoc.Descendants((xname) + "DataSetReference")
                            where q.Ancestors((xname) + "ReportParameter").ElementAt(0).Attribute("Name").Value == xpi.sName
                            select q;
                        foreach (var dropdown in
                            from q in xrepParms
                            select
                                new xcDDDataSet
                                {
                                    sSetName = q.Element((xname) + "DataSetName").Value,
                                    sSetValue = q.CheckAndReturnString(xname, "ValueField", "novalue"),
                                    sSetDisplay = q.CheckAndReturnString(xname, "LabelField", "nolabel")
                                })
                        {
                            xpi.sSetName = dropdown.sSetName;
                            xpi.sSetValue = dropdown.sSetValue;
                            xpi.sSetDisplay = dropdown.sSetDisplay;
                        }
                        // Fixed values are appended to sDDValue and sDDLabel together, so index i
                        // in both lists is one item; each ParameterValue must have both Value and
                        // Label children.
                        foreach (var ddvalue in
                            from q in
                                reportDoc.Descendants((xname) + "ParameterValue")
                            where q.Ancestors((xname) + "ReportParameter").ElementAt(0).Attribute("Name").Value == xpi.sName
                            select
                                new xcDDValues
                                {
                                    sDDValue = q.Element((xname) + "Value").Value,
                                    sDDLabel = q.Element((xname) + "Label").Value
                                })
                        {
                            xpi.sDDValue.Add(ddvalue.sDDValue);
                            xpi.sDDLabel.Add(ddvalue.sDDLabel);
                        }
                    }
                    // Text and date controls can also take a value from a data set. Here
                    // ValueField is required, because .Value on a missing element throws, and
                    // "none" marks that there is no display column.
                    if (xpi.sControlType == "TextBox" || xpi.sControlType == "DatePicker")
                    {
                        xrepParms =
                            from q in reportDoc.Descendants((xname) + "DataSetReference")
                            where q.Ancestors((xname) + "ReportParameter").ElementAt(0).Attribute("Name").Value == xpi.sName
                            select q;
                        foreach (var textbox in
                            from q in xrepParms
                            select
                                new xcDDDataSet
                                {
                                    sSetName = q.Element((xname) + "DataSetName").Value,
                                    sSetValue = q.Element((xname) + "ValueField").Value
                                })
                        {
                            xpi.sSetName = textbox.sSetName;
                            xpi.sSetValue = textbox.sSetValue;
                            xpi.sSetDisplay = "none";
                        }
                    }
                    // The last DefaultValue found under the parameter wins; later,
                    // ReconcileParmsAndHash may replace it from htParmValues or from the
                    // parameter's data set.
                    foreach (var dflt in
                        from q in reportDoc.Descendants((xname) + "DefaultValue")
                        where q.Ancestors((xname) + "ReportParameter").ElementAt(0).Attribute("Name").Value == xpi.sName
                        select
                            new xcDflt { sDefaultValue = q.CheckAndReturnDefault(xname, "") })
                    {
                        xpi.sDefaultValue = dflt.sDefaultValue;
                    }
                    // Recording the set name keeps fillDataSets from filling it as a result and
                    // keeps the exports from writing it; ReconcileParmsAndHash fills it on demand
                    // through fillDataSet.
                    if (!String.IsNullOrEmpty(xpi.sSetName))
                    {
                        ParameterDatasets.Add(xpi.sSetName);
                    }

                    // Dependents come from nested Parameter elements of this parameter's extra
                    // entry. ControlID and EnableRule are appended in pairs, which
                    // GetDependentCtrls relies on when it reads both lists by the same index.
                    if (xpi.hasDependents)
                    {
                        xrepParms = from re in reportExt.Descendants("ReportParameter")
                                    where re.Ancestors("ReportExtra").ElementAt(0).Attribute("ReportName").Value == reportName
                                    select re;
                        var xdeps = from a in xrepParms.SelectMany(re => re.Descendants("Parameter"),
                                        (re, x) => new { re, x })
                                    where a.re.Attribute("Name").Value == xpi.sName
                                    select new xcDependentCtrls
                                    {
                                        sDependentControlId = a.x.Element("ControlID").Value,
                                        sEnableRule = a.x.Element("EnableRule").Value
                                    };
                        foreach (var dep in xdeps)
                        {
                            xpi.sDependentControlId.Add(dep.sDependentControlId);
                            xpi.sEnableRule.Add(dep.sEnableRule);
                        }
                    }
                }
            }
            // Removes the version-filtered entries collected above by reference.
            xcParms.RemoveAll(i => paramsToBeRemoved.Contains(i));
        }

        /// <summary>
        /// Builds xcParms for a Telerik .trdx report. Prompt, type, Hidden and AllowBlank come from
        /// ReportAttributes.xml rows whose ReportName equals reportName (the .trdx file name
        /// without extension), while layout and dependents come from the ReportExtra block named
        /// reportNameExt. Unlike readReportParameters, it replaces xcParms instead of appending to
        /// it.
        /// </summary>
        public void readTelerikReportParameters(XDocument reportDoc, XDocument reportExt, XDocument reportAttr, string reportName, string reportNameExt)
        {
            string resourceValue = "";
           
            // Same namespace prefix handling as in readReportParameters: an empty namespace gives
            // plain names.
            string xname = "{" + ((XElement)reportDoc.FirstNode).Name.NamespaceName + "}";
            if (xname == "{}")
                xname = "";

            List<xcParameterInfo> paramsToBeRemoved = new List<xcParameterInfo>();
            // These settings blocks are matched on reportNameExt, the name the caller asked for,
            // rather than on the file-based reportName.
            var xrepSettings = from re in reportExt.Descendants("ReportSelectSettings")
                               where re.Ancestors("ReportExtra").ElementAt(0).Attribute("ReportName").Value == reportNameExt
                               select new xcReportSettingsInfo
                               {
                                   setName = re.Element("SelectDataSetName").Value,
                                   selectScope = re.Element("SelectScope").Value
                               };
            foreach (var setting in xrepSettings)
            {
                sSelectDSName = setting.setName;
                sSelectScope = setting.selectScope;
            }
            var xrepPanels = from re in reportExt.Descendants("AdvancedSettings")
                             where re.Ancestors("ReportExtra").ElementAt(0).Attribute("ReportName").Value == reportNameExt
                             select new xcReportPanelInfo
                             {
                                 hasAdvancedPanel = re.GetBool("AdvancedPanel", false)
                             };
            foreach (var opt in xrepPanels)
            {
                hasAdvancedPanel = opt.hasAdvancedPanel;
            }
            var xrepRBHS = from re in reportExt.Descendants("ReportRunByHierarchySettings")
                           where re.Ancestors("ReportExtra").ElementAt(0).Attribute("ReportName").Value == reportNameExt
                           select new xcReportRBHSettings
                           {
                               fromScope = re.Element("FromScope").Value,
                               toScope = re.Element("ToScope").Value
                           };
            foreach (var setting in xrepRBHS)
            {
                fromScope = setting.fromScope;
                toScope = setting.toScope;
            }

            // Two joins in sequence. The first is an inner join with ReportAttributes.xml, so a
            // .trdx parameter with no ReportAttribute row of the same case-insensitive name is
            // dropped. The second is the same left outer join with ReportExtra.xml as in
            // readReportParameters: missing entries get DisplayOrder 100 and the order is stable.
            // Hidden and AllowBlank go through Convert.ToBoolean, which accepts "true" or "false"
            // in any case and throws FormatException on other text.
            var xrepParms = 
                (from p in reportDoc.Descendants(xname + "ReportParameter")
                 join attr in reportAttr.Descendants("ReportAttribute") 
                    .Where(a => a.Attribute("ReportName").Value == reportName)
                    on p.Attribute("Name").Value.ToLower() equals attr.Attribute("AttributeName").Value.ToLower()
                 select new
                 {
                     ReportName = reportName,
                     ParameterName = p.Attribute("Name").Value,
                     Prompt = attr.Attribute("Prompt").Value,
                     DataType = attr.Attribute("DataType").Value,
                     Hidden = attr.Attribute("Hidden").Value,
                     AllowBlank = attr.Attribute("AllowBlank").Value,
                     Nullable = attr.Attribute("Nullable").Value
                 } into attr
                 join attrExt in reportExt.Descendants("ReportParameter")
                    .Where(r => r.Ancestors("ReportExtra").ElementAt(0).Attribute("ReportName").Value == reportNameExt)
                    on attr.ParameterName.ToLower() equals attrExt.Attribute("Name").Value.ToLower()
                 into reportParamsGroup
                 from y in reportParamsGroup.DefaultIfEmpty(new XElement("ReportParameter",
                     new XAttribute("Name", attr.ParameterName.ToLower()),
                     new XElement("DisplayOrder", 100)))
                 select new { attr, y })
                 .OrderBy(re => (int)re.y.Element("DisplayOrder")).Select(a => new xcParameterInfo
                 {
                     sName = a.attr.ParameterName,
                     sPrompt = a.attr.Prompt,
                     sDataType = a.attr.DataType,
                     bHidden = Convert.ToBoolean(a.attr.Hidden),
                     bAllowBlank = Convert.ToBoolean(a.attr.AllowBlank),
                     sVersions = a.y.Attribute2ListOfInts("Versions"),
                     sControlType = a.y.CheckAndReturnString("ControlType", ""),
                     sControlOption = a.y.CheckAndReturnString("ControlOption", ""),
                     sResourceName = a.y.CheckAndReturnString("ResourceName", "Prompt"),
                     sValidationType = a.y.CheckAndReturnString("Validation", ""),
                     sLabelColumn = a.y.CheckAndReturnString("LabelColumn", "0"),
                     sControlColumn = a.y.CheckAndReturnString("ControlColumn", "0"),
                     sRow = a.y.CheckAndReturnString("Row", "0"),
                     sLabelWidth = a.y.CheckAndReturnString("LabelWidth", "0"),
                     sControlWidth = a.y.CheckAndReturnString("ControlWidth", "0"),
                     sControlHeight = a.y.CheckAndReturnString("ControlHeight", "0"),
                     sVerticalAlignment = a.y.AttributeToVAlignment("VerticalAlignment"),
                     sHelpResourceName = a.y.CheckAndReturnString("HelpResourceName", ""),
                     hasDependents = a.y.GetBool("HasDependents", false),
                     inAdvancedPanel = a.y.GetBool("InAdvancedPanel", false),
                     choiceList = a.y.CheckAndReturnString("ChoiceList", string.Empty) == string.Empty ? null : new List<string>(a.y.CheckAndReturnString("ChoiceList", string.Empty).Split(',')),
                     hiddenForHosted = a.y.GetBool("HiddenForHosted", false),
                     sLabelOrientation = a.y.CheckAndReturnString("LabelOrientation", "Left")
                 });

            // The query runs here, and its result becomes a new list that replaces any earlier
            // parameters.
            this.xcParms = new List<xcParameterInfo>(xrepParms);

            foreach (var xpi in xcParms)
            {
                // A parameter whose Versions list omits the running version is removed after the
                // loop and not processed further.
                if (xpi.sVersions != null && !xpi.sVersions.Contains(VersionCompatible.VersionNumber))
                {
                    paramsToBeRemoved.Add(xpi);
                }
                else
                {
                    if (xpi.sControlType == "UserPicker")
                    {
                        this.containsUserPicker = true;
                    }
                    if (xpi.sName == "AsOfLabel")
                    {
                        this.containsAsOfLabel = true;
                    }

                    // As in readReportParameters, a non-default ResourceName overrides the prompt
                    // from ReportAttributes.xml when the resource has text.
                    if (xpi.sResourceName != "Prompt")
                    {
                        resourceValue = GetResource(xpi.sResourceName);
                        if (!String.IsNullOrEmpty(resourceValue))
                            xpi.sPrompt = resourceValue;
                    }
                   
                    int i;
                    if (xpi.choiceList != null && xpi.choiceList.Count > 0)
                    {
                        for (i = 0; i < xpi.choiceList.Count; i++)
                        {
                            xpi.choiceList[i] = GetResource(xpi.choiceList[i]);
                        }
                    }
                   
                    // In a .trdx file the list source is the AvailableValues element of the
                    // parameter, read from its DataSourceName, ValueMember and DisplayMember
                    // attributes. A missing DataSourceName yields "nosource", which is non-empty
                    // and is therefore still added to ParameterDatasets below.
                    if (xpi.sControlType == "DropDown" || xpi.sControlType == "ComboBox" || xpi.sControlType == "MultiSelectListBox")
                    {
                        foreach (var dropdown in
                            from q in reportDoc.Descendants((xname) + "AvailableValues").Where(q => q.Ancestors((xname) + "ReportParameter").ElementAt(0).Attribute("Name").Value == xpi.sName)
                            select
                                new xcDDDataSet
                                {
                                    sSetName = q.CheckAndReturnAttributeString("", "DataSourceName", "nosource"),
                                    sSetValue = q.CheckAndReturnAttributeString("", "ValueMember", "novalue"),
                                    sSetDisplay = q.CheckAndReturnAttributeString("", "DisplayMember", "nolabel")
                                })
                        {
                            xpi.sSetName = dropdown.sSetName;
                            xpi.sSetValue = dropdown.sSetValue;
                            xpi.sSetDisplay = dropdown.sSetDisplay;
                        }
                        // Fixed list items are read from ParameterValue elements with Value and
                        // Label children and appended in step, so both lists share indexes.
                        foreach (var ddvalue in
                            from q in
                                reportDoc.Descendants((xname) + "ParameterValue").Where(q => q.Ancestors((xname) + "ReportParameter").ElementAt(0).Attribute("Name").Value == xpi.sName)
                            select
                                new xcDDValues
                                {
                                    sDDValue = q.Element((xname) + "Value").Value,
                                    sDDLabel = q.Element((xname) + "Label").Value
                                })
                        {
                            xpi.sDDValue.Add(ddvalue.sDDValue);
                            xpi.sDDLabel.Add(ddvalue.sDDLabel);
                        }
                    }
                    if (xpi.sControlType == "TextBox" || xpi.sControlType == "DatePicker")
                    {
                        // Text and date controls look for DataSetReference elements under the
                        // parameter; a match must carry DataSetName and ValueField, or .Value
                        // throws.
                        var xrepDataSetRefs = reportDoc.Descendants((xname) + "DataSetReference").Where(q => q.Ancestors((xname) + "ReportParameter").ElementAt(0).Attribute("Name").Value == xpi.sName);

                        foreach (var textbox in
                            from q in xrepDataSetRefs
                            select
                                new xcDDDataSet
                                {
                                    sSetName = q.Element((xname) + "DataSetName").Value,
                                    sSetValue = q.Element((xname) + "ValueField").Value
                                })
                        {
                            xpi.sSetName = textbox.sSetName;
                            xpi.sSetValue = textbox.sSetValue;
                            xpi.sSetDisplay = "none";
                        }
                    }

                    // The default is the text of String elements under the parameter's Value
                    // elements; when there are several, the last one wins.
                    var xrepNamedParms = reportDoc.Descendants((xname) + "ReportParameter").Where(q => q.Attribute("Name").Value == xpi.sName);
                    if (xrepNamedParms != null)
                    {

                        foreach (var q in xrepNamedParms)
                        {

                            foreach (var dflt in
                                from p in q.Descendants(xname + "Value").Descendants(xname + "String")
                                select
                                    new xcDflt { sDefaultValue = p != null ? p.Value : "" })
                            {
                                xpi.sDefaultValue = dflt.sDefaultValue;
                            }
                        }
                    }

                    // Same bookkeeping as the .rdlc reader: the parameter's data set is kept out
                    // of result filling and exports.
                    if (!String.IsNullOrEmpty(xpi.sSetName))
                    {
                        ParameterDatasets.Add(xpi.sSetName);
                    }

                    // Dependents come from the ReportExtra block named reportNameExt and are
                    // appended to the two lists in pairs, keeping indexes aligned for
                    // GetDependentCtrls.
                    if (xpi.hasDependents)
                    {
                        var xrepExtraParms = reportExt.Descendants("ReportParameter").Where(re => re.Ancestors("ReportExtra").ElementAt(0).Attribute("ReportName").Value == reportNameExt);
                        var xdeps = from a in xrepExtraParms.SelectMany(re => re.Descendants("Parameter"),
                                        (re, x) => new { re, x })
                                    where a.re.Attribute("Name").Value == xpi.sName
                                    select new xcDependentCtrls
                                    {
                                        sDependentControlId = a.x.Element("ControlID").Value,
                                        sEnableRule = a.x.Element("EnableRule").Value
                                    };
                        foreach (var dep in xdeps)
                        {
                            xpi.sDependentControlId.Add(dep.sDependentControlId);
                            xpi.sEnableRule.Add(dep.sEnableRule);
                        }
                    }
                }
            }
            // Drops the parameters filtered out by version, as in readReportParameters.
            xcParms.RemoveAll(i => paramsToBeRemoved.Contains(i));
        }

        /// <summary>
        /// Looks the key up in the "Resources.Reports" resource set with resourceCulture. While
        /// resourceCulture is null (until InitCulture sets it), ResourceManager uses the thread's
        /// current UI culture.
        /// </summary>
        public string GetResource(string sResourceName)
        {
            string resourceValue = "";
            resourceValue = ResourceManager.GetString(sResourceName, resourceCulture);

            return resourceValue;
        }

        /// <summary>
        /// Returns the prompt of the first parameter with exactly this name, or "" when no
        /// parameter has that name.
        /// </summary>
        public string GetPromptForParm(string sParmName)
        {
            string answer = "";
            xcParameterInfo parmInfo = new xcParameterInfo();
            for (int i = 0; i < xcParms.Count; i++)
            {
                parmInfo = xcParms[i];
                if (parmInfo.sName == sParmName)
                {
                    answer = parmInfo.sPrompt;
                    break;
                }
            }
            return answer;
        }

        /// <summary>
        /// Collects the queries of an .rdlc report. Only DataSet elements with a non-empty
        /// Query/CommandText count, and each DataSet must have a Query element or the filter
        /// throws. The collected sets are appended to xcNeededSets, and that list is returned.
        /// </summary>
        public List<xcRequiredSet> identifyDataSets(XDocument reportDoc)
        {
            string xname = "{" + ((XElement)reportDoc.FirstNode).Name.NamespaceName + "}";
            if (xname == "{}")
                xname = "";

            // The sets are added to xcNeededSets first, so the loop below can attach query
            // parameters to every stored set by name.
            var neededSets =
                from a in reportDoc.Descendants(xname + "DataSet").Where(p => p.Element(xname + "Query").Element(xname + "CommandText").Value != "")
                select new xcRequiredSet
                {
                    setName = a.Attribute("Name").Value,
                    sCommandText = a.Element(xname + "Query").Element(xname + "CommandText").Value
                };

            foreach (var r in neededSets)
            {
                xcNeededSets.Add(r);
            }

            foreach (xcRequiredSet r in xcNeededSets)
            {
                // Query parameters belong to the set named by their nearest DataSet ancestor;
                // their names and values are appended in pairs. After that, sMethod is taken from
                // the command text with reportExtensions.ExtractKeyName between the Name=" marker
                // and the following quote.
                var neededParms = from q in reportDoc.Descendants(xname + "QueryParameter").Where(q => q.Ancestors(xname + "DataSet").ElementAt(0).Attribute("Name").Value == r.setName)
                                  select new xcQParms
                                  {
                                      sQPName = q.Attribute("Name").Value,
                                      sQPValue = q.Element(xname + "Value").Value
                                  };
                foreach (var qp in neededParms)
                {
                    r.sQPValue.Add(qp.sQPValue);
                    r.sQPName.Add(qp.sQPName);
                }
                //get qp name and values
                r.sMethod = reportExtensions.ExtractKeyName(r.sCommandText, "Name=\"", "\"");
            }

            return xcNeededSets;
        }

        /// <summary>
        /// Collects the queries of a .trdx report from ObjectDataSource elements under DataSources
        /// and appends them to xcNeededSets, which it returns.
        /// </summary>
        public List<xcRequiredSet> identifyTelerikDataSets(XDocument reportDoc)
        {
            string xname = "{" + ((XElement)reportDoc.FirstNode).Name.NamespaceName + "}";
            if (xname == "{}")
                xname = "";

            var neededSets = from p in reportDoc.Descendants(xname + "DataSources").Descendants(xname + "ObjectDataSource")
                             select p;
            if (neededSets != null)
            {
                foreach (var d in neededSets)
                {

                    // A data source without a DataMember attribute is not queried at all; for the
                    // others, the DataMember names both the command text and the method that
                    // fillDataSet2 dispatches on.
                    if (d.Attribute("DataMember") != null)
                    {
                        xcRequiredSet reqSet = new xcRequiredSet();
                        reqSet.setName = d.Attribute("Name").Value;
                        reqSet.sCommandText = d.Attribute("DataMember").Value;
                        reqSet.sMethod = reqSet.sCommandText;

                        foreach (var p in d.Descendants(xname + "ObjectDataSourceParameter"))
                        {
                            xcQParms q = new xcQParms();
                            q.sQPName = p.Attribute("Name").Value;
                            // Each ObjectDataSourceParameter must carry a Value/String child,
                            // whose text becomes the query parameter value; otherwise the chained
                            // Element calls throw.
                            q.sQPValue = p.Element(xname + "Value").Element(xname + "String").Value;
                            reqSet.sQPName.Add(q.sQPName);
                            reqSet.sQPValue.Add(q.sQPValue);
                        }
                        xcNeededSets.Add(reqSet);
                    }
                }
            }

            return xcNeededSets;
        }

        /// <summary>
        /// For an async job with a TaskID, xcSets is replaced by whatever xcSchedule has stored for
        /// that task before the check. The result is true only when xcSets holds at least one set.
        /// </summary>
        public bool isThereDataSets()
        {
            if (job4Async != null && !String.IsNullOrEmpty(job4Async.TaskID))
            {
                xcSets = xcSchedule.GetReportData(job4Async.TaskID);
            }
            return (xcSets != null && xcSets.Count > 0);
        }

        /// <summary>
        /// Fills every needed result set that is not yet in xcSets, locally, through fillDataSet2.
        /// </summary>
        public void fillDataSets()
        {
            // On the async path the data is expected to be in xcSets already (see
            // isThereDataSets), so only the row-limit flag is refreshed and no query runs.
            if (RunningAync())
            {
                PostProcessDataSets();
                return;
            }
            string exceptionOut;
            // Before any query runs, the operation must be allowed for the current selection;
            // otherwise a ControlPointException is thrown with the check's message, or "Operation
            // <report> cannot be run on farm" when that message is empty.
            if (xcSchedule.CheckIfOpCanBeRun(reportName, rptSrvc.selection, out exceptionOut) == false)
            {
                if (exceptionOut.Length == 0)
                {
                    exceptionOut = string.Format("Operation {0} cannot be run on farm", reportName);
                }
                throw new ControlPointException(exceptionOut);
            }
            // The clear comes before the loop so that the result sets just removed are not found
            // by isDSAlreadyThere and are queried again.
            if (needDSClear)
            {
                ClearReportDataSets();
                needDSClear = false;
                CoreCommon.ForceGC();
            }
            for (int i = 0; i < xcNeededSets.Count; i++)
            {
                xcRequiredSet r = xcNeededSets[i];
                // Parameter data sets are skipped here and filled only on demand through
                // fillDataSet; a set already in xcSets is not queried twice.
                if (!isDSAlreadyThere(r.setName) && !ParameterDatasets.Contains(r.setName))
                {
                    xcPopulatedDataSet d = fillDataSet2(r);
                    xcSets.Add(d);
                    if (d.bTooManyRows)
                    {
                        reportLimitError = true;
                    }
                    if (d.bProcessedWithErrors)
                    {
                        reportProcessedWithErrors = true;
                    }
                }
            }
        }

        /// <summary>
        /// The removals are collected first and applied afterwards, because removing from xcSets
        /// inside its own foreach would throw InvalidOperationException.
        /// </summary>
        public void ClearReportDataSets()
        {
            // remove all Report DataSets to free up memory (ParameterDataSets are used during report processing and will be removed in next logical step)
            List<xcPopulatedDataSet> removeList = new List<xcPopulatedDataSet>();
            // With no list there is nothing to clear, and xcSets stays null.
            if (xcSets == null)
                return;
            foreach (xcPopulatedDataSet ds in xcSets)
            {
                if (CPReportsCommon.IsReportResultDS(ds, ParameterDatasets))
                {
                    removeList.Add(ds);
                }
            }
            foreach (xcPopulatedDataSet ds in removeList)
            {
                xcSets.Remove(ds);
            }
        }
        //
        //MF methods
        //
        public string GetFarmGuid()
        {
            // The FARMGUID value is used only when the report declares a FARMGUID parameter and
            // the value is longer than 10 characters. A GUID string is 36 characters, so shorter
            // placeholder values fall back to the local farm's id.
            string FARMGUID = "";
            List<xcParameterInfo> fgollect = xcParms.Where(parm => parm.sName == "FARMGUID").ToList();
            if (((fgollect != null) && (fgollect.Count > 0)) && htParmValues.ContainsKey("FARMGUID")
                && CoreCommon.xc2string(htParmValues["FARMGUID"]).Length > 10)
            {
                FARMGUID = CoreCommon.xc2string(htParmValues["FARMGUID"]);
            }
            else
            {
                FARMGUID = SPAccessC.GetFarmId().ToString();
            }
            return FARMGUID;
        }

        /// <summary>
        /// Builds a one-time report job for farmguid: a new TaskID, format "DataSet", the current
        /// selection serialized as scope XML and htParmValues turned into parameter XML.
        /// </summary>
        public xcJobDataContract CreateJobContract(string farmguid)
        {
            xcJobDataContract xcr = new xcJobDataContract();
            xcr.sJobCode = this.reportName;
            xcr.sJobType = "Report";
            // InitializeOneTimeJob runs before the format, TaskID, farm and XML fields are
            // assigned, so the values set below are the ones the contract carries.
            CoreCommon.InitializeOneTimeJob(xcr, SPAccessC.GetUserName());
            xcr.sReportFormat = "DataSet";
            xcr.TaskID = Guid.NewGuid().ToString();
            xcr.sFarmGuid = farmguid;
            xcr.sJobScopeXml = xcSchedule.SerializeSelection(rptSrvc.selection);
            // Only keys that are declared parameters reach the job, and SessionId is left out (see
            // turnReportHashtableIntoXML).
            xcr.sParmXml = turnReportHashtableIntoXML();
            return xcr;
        }

       

        /// <summary>
        /// TheRSRealTimeProcessing calls the farm for the datasets (MF operation) or calls itself if it is the home farm
        /// </summary>
        public string FillDataSetsMF(xcJobDataContract rpt, List<PTTreeNode> selection, string fileType)
        {
            // Holds the error text to return. Each farm that fails without aborting adds a space
            // and its message, so failures "A" then "B" give " A B"; an outer failure replaces it
            // with that exception's message.
            string message = "";
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Before fillDataSets - job # " + rpt.nScheduledJobId.ToString(), SchedulingSwitch);

            try
            {
                ReportDataContract reportDataContractCombined = null;
                // Each distinct farm in the selection is processed once, in order of first
                // appearance.
                IEnumerable<Guid> farmguids = selection.Select(p => p.FARMGUID).Distinct();
                List<MFOperation> mfOps = new List<MFOperation>();

                foreach (Guid farmguid in farmguids)
                {
                    // A cancel request for the task stops the loop before the next farm starts;
                    // whatever was combined so far is still used below.
                    if (new ProgressMonitor().CheckCancel(rpt.TaskID))
                    {
                        break;
                    }
                    ReportDataContract reportDataContract = new ReportDataContract();

                    // Impersonating IntPtr.Zero makes the thread run as the process identity for
                    // this farm's work; the finally block below undoes it even when the work
                    // throws.
                    WindowsImpersonationContext impersonationContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                    // The same list is cleared and refilled for each farm, so the cache entry
                    // under ACTIONJOBCACHEKEY plus TaskID holds only the current farm's operation,
                    // marked STARTED; a farm that cannot be found leaves it empty.
                    mfOps.Clear();
                    FarmDataContract farm = Belvovan.Core.Logic.Navigation.Navigation.GetFarm(farmguid.ToString());
                    if (farm != null)
                    {
                        MFOperation mfOpr = cpPresenter.Services.xcScheduleProto.CreateMFOperation(rpt, farm);
                        mfOpr.Status = "STARTED";
                        mfOps.Add(mfOpr);
                    }
                    xcCache.StoreCacheObject(mfOps, "ACTIONJOBCACHEKEY" + rpt.TaskID);
                    try
                    {
                        // The home farm runs fillDataSets in this process. The contract then
                        // points at this instance's own xcSets and ParameterDatasets lists rather
                        // than at copies.
                        if (SPAccessA.IsHomeFarm(farmguid.ToString()))
                        {
                            rpt.sReportFormat = fileType;
                            rptSrvc.TaskID = rpt.TaskID;
                            fillDataSets();
                            ReportDataContract xrD = new ReportDataContract();
                            reportDataContract.PopulatedDataSets = xcSets;
                            reportDataContract.ParameterDatasets = ParameterDatasets;
                        }
                        else
                        {
                            // A remote farm is always asked for raw data sets. The job user is
                            // adjusted for that farm, and ProcessReportJob runs through a
                            // Scheduling client with a fresh session id and the navigation
                            // timeout, with elevated privileges.
                            rpt.sReportFormat = "DataSet";
                            var clnt = Common.GetWCFClient(farmguid.ToString(), "Scheduling", false
                                , sessionId: Guid.NewGuid().ToString()
                                , timeout: galsaRio.Logic.CoreCommon.GetNavigationTimeOut());
                            CPCommonA.AdjustJobUser(rpt, farmguid);
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "FillDataSetsMF- call ProcessReportJob with URL " + clnt.ServiceUri.ToString(), WCFClient.WCFTraceSwitch);
                            xcSecurity.RunWithElevatedPrivileges(() =>
                            clnt.UseServiceClient<IScheduling>(client =>
                                {
                                    reportDataContract = client.ProcessReportJob(rpt, rptSrvc.isFromScheduler);
                                }));
                        }
                    }
                    catch(Exception e)
                    {
                        // A failed farm contributes no data. When the ABORTREPORTONERROR setting
                        // is true, the error is rethrown to the outer catch and the remaining
                        // farms are skipped; otherwise it is traced and its message added to the
                        // returned text.
                        reportDataContract = null;
                        if (SNames.IsTrue("ABORTREPORTONERROR"))
                        {
                            mfOps.Clear();
                            throw;
                        }
                        else                        
                            LoggingUtil.WriteTrace(TraceLevel.Error, "Error executing report on the farm (guid- " + farmguid + "):" + e.ToString(), SchedulingSwitch, 890);
                        message = message + " " + e.Message;
                    }
                    finally
                    {
                        // Ends the impersonation started for this farm, even when the farm call
                        // failed.
                        if (impersonationContext != null)
                            impersonationContext.Undo();
                    }
                    // The first farm that returns data becomes the base, after
                    // CreateCompatibleReport may add an empty PermittedUsersDS to it. Later farms
                    // only add rows to result sets that already exist in the base under the same
                    // name.
                    if (reportDataContract != null)
                    {
                        if (reportDataContractCombined == null)
                        {
                            reportDataContractCombined = reportDataContract;

                            CreateCompatibleReport(reportDataContractCombined, rpt);
                        }
                        else if (reportDataContract.PopulatedDataSets != null)
                        {
                            //join the PopulatedDataSets under the same name
                            foreach (var ds in reportDataContract.PopulatedDataSets)
                            {
                                // Parameter sets from later farms are ignored, and result sets the
                                // base does not have are dropped. Merge keeps the rows already in
                                // the base, and with MissingSchemaAction.Ignore, columns the base
                                // table lacks are discarded.
                                if (CPReportsCommon.IsReportResultDS(ds, reportDataContract.ParameterDatasets))
                                {
                                    var dscomb = reportDataContractCombined.PopulatedDataSets
                                        .Where(x => x.setName == ds.setName).FirstOrDefault();
                                    if (dscomb != null)
                                        dscomb.ds.Merge(ds.ds, true, MissingSchemaAction.Ignore);
                                }
                            }

                        }
                    }
                }

                // After all farms, the combined sets replace xcSets and are sorted by
                // SortActivityStorageDS; if no farm returned data, xcSets is left as it was.
                mfOps.Clear();
                if (reportDataContractCombined != null && reportDataContractCombined.PopulatedDataSets != null)
                {
                    this.xcSets = reportDataContractCombined.PopulatedDataSets;
                    CPReportsCommon.SortActivityStorageDS(xcSets);
                }
            }
            catch (Exception ex)
            {
                // Any error that escapes is logged with the job number. Callers that asked for
                // "DataSet" get the exception rethrown; others get its message as the return
                // value.
                LoggingUtil.WriteTrace(TraceLevel.Error, "after fillDataSets- job #" +
                rpt.nScheduledJobId + ":" + ex.ToString(), SchedulingSwitch, 891);

                if (fileType == "DataSet")
                {
                    throw;
                }
                //log error
                CommonC.LogError(ex, "", "FillDataSetsMF");
                message = ex.Message;
            }
            // Callers can count on a non-null xcSets after this method, even when every farm
            // failed.
            if (this.xcSets == null)
            {
                this.xcSets = new List<xcPopulatedDataSet>();
            }
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "After fillDataSets - job # " + rpt.nScheduledJobId.ToString(), SchedulingSwitch);
            return message;
        }
            
        /// <summary>
        /// Used on the async path in place of filling: it sets reportLimitError if any set has
        /// bTooManyRows (stopping at the first one) and replaces a null xcSets with an empty list.
        /// It does not touch reportProcessedWithErrors.
        /// </summary>
        public void PostProcessDataSets()
        {
            if (xcSets != null)
            {
                foreach (xcPopulatedDataSet r in xcSets)
                {
                    if (r.bTooManyRows)
                    {
                        reportLimitError = true;
                        break;
                    }
                }
            }
            else
            {
                xcSets = new List<xcPopulatedDataSet>();
            }
        }

        /// <summary>
        /// Adjusts the first farm's result before other farms are merged into it.
        /// </summary>
        public void CreateCompatibleReport(ReportDataContract reportDataContractCombined, xcJobDataContract rpt)
        {
            if (rpt != null)
            {
                // A null job code becomes "", which matches none of the names below, so nothing is
                // added.
                string jobReportName = rpt.sJobCode == null ? string.Empty : rpt.sJobCode.ToLower();

                // Only a result with exactly five sets for one of the listed rights reports is
                // changed. An empty PermittedUsersDS with the columns FARMGUID, FARMNAME and
                // TPermitted is appended, so for example five sets for xcrRightsBySiteUser become
                // six. Any other count or name is left unchanged.
                switch (reportDataContractCombined.PopulatedDataSets.Count)
                {
                    case 5:
                        if (jobReportName == "xcrcomprightsbyusersite" || jobReportName == "xcrcomprightsbysiteuser"
                            || jobReportName == "xcrrightsbyusersite" || jobReportName == "xcrrightsbysiteuser"
                            || jobReportName == "xcrrightsbyitemuser" || jobReportName == "xcrxcrrightsbysiteuserlist")
                        {
                            xcPopulatedDataSet xcp = new xcPopulatedDataSet();
                            DataTable permittedUsersDt = new DataTable("PermittedUsersDS");
                            ReportsCommon.createColumns(new string[] { "FARMGUID", "FARMNAME", "TPermitted" }, permittedUsersDt);

                            DataSet permittedUsersDs = new DataSet("PermittedUsersDS");
                            permittedUsersDs.Tables.Add(permittedUsersDt);
                            xcp.ds = permittedUsersDs;
                            xcp.setName = "PermittedUsersDS";
                            reportDataContractCombined.PopulatedDataSets.Add(xcp);
                        }
                        break;
                    default:
                        break;

                }
            }
            
        }

        /// <summary>
        /// Exact, case-sensitive search of xcSets by set name. As a side effect, a null xcSets is
        /// replaced by an empty list, which fillDataSet relies on before it adds to the list.
        /// </summary>
        public bool isDSAlreadyThere(string setName)
        {
            bool ans = false;
            string newSetName = "";
            if (xcSets == null)
            {
                xcSets = new List<xcPopulatedDataSet>();
                return ans;
            }
            for (int i = 0; i < xcSets.Count; i++)
            {
                newSetName = xcSets[i].setName;
                if (setName == newSetName)
                {
                    ans = true;
                }
            }
            return ans;
        }

        /// <summary>
        /// Returns the last set in xcSets with this name, or a new empty xcPopulatedDataSet (not
        /// null) when none matches; xcSets must not be null.
        /// </summary>
        public xcPopulatedDataSet getPopulatedDataSet(string setName)
        {
            xcPopulatedDataSet ans = new xcPopulatedDataSet();
            xcPopulatedDataSet populatedSet;
            for (int i = 0; i < xcSets.Count; i++)
            {
                populatedSet = new xcPopulatedDataSet();
                populatedSet = xcSets[i];
                if (setName == populatedSet.setName)
                {
                    ans = populatedSet;
                }
            }
            return ans;
        }

        /// <summary>
        /// Returns the dependent controls of the first parameter named controlId, pairing
        /// sDependentControlId[i] with sEnableRule[i]; the parameter readers append both lists
        /// together, so their lengths match. An unknown id gives an empty list.
        /// </summary>
        public List<xcDependentCtrls> GetDependentCtrls(string controlId)
        {
            List<xcDependentCtrls> answer = new List<xcDependentCtrls>();
            foreach (xcParameterInfo parmInfo in xcParms)
            {
                if (parmInfo.sName == controlId)
                {
                    for (int i = 0; i < parmInfo.sDependentControlId.Count; i++)
                    {
                        xcDependentCtrls newob = new xcDependentCtrls();
                        newob.sDependentControlId = parmInfo.sDependentControlId[i].ToString();
                        newob.sEnableRule = parmInfo.sEnableRule[i].ToString();
                        answer.Add(newob);
                    }
                    break;
                }
            }
            return answer;
        }

        /// <summary>
        /// Returns the named set from xcSets, filling and caching it first if needed;
        /// ReconcileParmsAndHash uses this for parameter data sets.
        /// </summary>
        public xcPopulatedDataSet fillDataSet(string dsname)
        {
            xcPopulatedDataSet answer = new xcPopulatedDataSet();

            xcRequiredSet neededSet = new xcRequiredSet();
            xcRequiredSet matchedSet = new xcRequiredSet();
            string matchedSetName = "";
            // If several needed sets share the name, the last one wins.
            for (int i = 0; i < xcNeededSets.Count; i++)
            {
                neededSet = xcNeededSets[i];
                if (dsname == neededSet.setName)
                {
                    matchedSet = neededSet;
                    matchedSetName = neededSet.setName;
                }
            }
            // The order of this test matters: isDSAlreadyThere runs first and turns a null xcSets
            // into an empty list before Add or getPopulatedDataSet touch it. A name missing from
            // xcNeededSets leaves matchedSetName empty, so the else branch runs and usually
            // returns an empty set.
            if (!isDSAlreadyThere(matchedSetName) && !String.IsNullOrEmpty(matchedSetName))
            {
                answer = fillDataSet2(matchedSet);
                xcSets.Add(answer);
            }
            else
            {
                answer = getPopulatedDataSet(matchedSetName);
            }
            return answer;
        }

        /// <summary>
        /// Fills one needed set for the main report, using reportName and htParmValues.
        /// </summary>
        public xcPopulatedDataSet fillDataSet2(xcRequiredSet d)
        {
            // In client object-model mode, the common scope of the home-farm nodes in the
            // selection is cached under "CommonScope" plus TaskID before the query runs; a null
            // scope is not cached.
            if (SPAccessC.isClientOM)
            {
                PTTreeNode nd = SelectionCommonA.getCommonScope(
                    rptSrvc.selection.Cast<PTTreeNode>().Where( p => p.FARMGUID == SPAccessC.GetFarmId() ).ToList());
                if (nd != null)
                {
                    xcCache.StoreCacheObject(nd, "CommonScope" + rptSrvc.TaskID);
                }
            }

            // GetReportHeadings and Search go through rptSrvc. Every other method goes through a
            // new report manager built from the selection, the scheduler flag, the TaskID and the
            // current user.
            if (d.sMethod == "GetReportHeadings" || d.sMethod == "Search")
            {
                return CPReportsCommon.fillDataSet2(d, reportName, htParmValues, rptSrvc, isFarmAdmin, nUserId, sURLbase);
            }
            else
            {
                var _rmg = CPReportsCommon.CreateReportManager(rptSrvc.selection, rptSrvc.isFromScheduler, rptSrvc.TaskID, rptSrvc.sCurrentUser);
                return CPReportsCommon.fillDataSet2(d, reportName, htParmValues, _rmg, isFarmAdmin, nUserId, sURLbase);
            }
        }
       
        /// <summary>
        /// Same as fillDataSet2, except that the sub-report's name and its own parameter values are
        /// passed in place of reportName and htParmValues.
        /// </summary>
        public xcPopulatedDataSet fillDataSetSubTelerik(xcRequiredSet d, PropertyDict subParams,string SubReportName)
        {
            if (SPAccessC.isClientOM)
            {
                PTTreeNode nd = SelectionCommonA.getCommonScope(
                    rptSrvc.selection.Cast<PTTreeNode>().Where(p => p.FARMGUID == SPAccessC.GetFarmId()).ToList());
                if (nd != null)
                {
                    xcCache.StoreCacheObject(nd, "CommonScope" + rptSrvc.TaskID);
                }
            }

            if (d.sMethod == "GetReportHeadings" || d.sMethod == "Search")
            {
                return CPReportsCommon.fillDataSet2(d, SubReportName, subParams, rptSrvc, isFarmAdmin, nUserId, sURLbase);
            }
            else
            {
                var _rmg = CPReportsCommon.CreateReportManager(rptSrvc.selection, rptSrvc.isFromScheduler, rptSrvc.TaskID, rptSrvc.sCurrentUser);
                return CPReportsCommon.fillDataSet2(d, SubReportName, subParams, _rmg, isFarmAdmin, nUserId, sURLbase);
            }
        }
       

        /// <summary>
        /// The scope node is taken from the page, and PopulateTypeAndGuid also stores RootGuid and
        /// RootType in htParmValues before the parameters are reconciled.
        /// </summary>
        public void ReconcileParmsAndHash(xcPage page, bool bDirect)
        {
            PTTreeNode nd = PopulateTypeAndGuid(page);
            ReconcileParmsAndHash(bDirect, nd);
        }

        public void ReconcileParmsAndHash(bool bDirect)
        {
            // The first selected node serves as the scope, so rptSrvc.selection must hold at least
            // one node.
            PTTreeNode nd = rptSrvc.selection[0];
            ReconcileParmsAndHash(bDirect, nd);
        }

        /// <summary>
        /// Makes xcParms and htParmValues agree: a value already in the hash becomes the
        /// parameter's default, and every other parameter gets a computed default that is then
        /// written to the hash.
        /// </summary>
        public void ReconcileParmsAndHash(bool bDirect, PTTreeNode nd)
        {
            xcParameterInfo parmInfo = new xcParameterInfo();
            xcPopulatedDataSet ds = new xcPopulatedDataSet();
            DataRow row = null;
            bool tookWebDefault = false;
            for (int i = 0; i < xcParms.Count; i++)
            {
                tookWebDefault = false;
                parmInfo = xcParms[i];
                // The hash wins; for such a parameter, none of the defaulting steps below run and
                // the hash entry is left as it is.
                if (htParmValues.ContainsKey(parmInfo.sName))
                {
                    parmInfo.sDefaultValue = htParmValues[parmInfo.sName].ToString();
                }
                else
                {
                    // IsOnline, isExpanded and RootGuid form one if/else chain. The checks that
                    // follow are independent and can still change the default set here.
                    if (parmInfo.sName == "IsOnline")
                    {
                        parmInfo.sDefaultValue = SPAccessC.isClientOM.ToString();
                    }
                    else if (parmInfo.sName == "isExpanded")
                    {
                        parmInfo.sDefaultValue = "true";
                    }
                    else if ((parmInfo.sName == "RootGuid") && (!htParmValues.ContainsKey(parmInfo.sName))
                        && (String.IsNullOrEmpty(parmInfo.sDefaultValue)))
                    {
                        // RootGuid defaults to the root found by PopulateTypeAndGuid. For a LIST
                        // or LIB node it uses the node's WEBGUID instead, i.e. the web that holds
                        // the list.
                        parmInfo.sDefaultValue = this.sRootGuid;
                        if (nd.type == "LIST" || nd.type == "LIB")
                        {
                            parmInfo.sDefaultValue = nd.WEBGUID.ToString();
                        }
                    }

                    // Inside this branch webguid is absent from the hash, so it is set directly
                    // from the node's WEBGUID, or to "" when that is Guid.Empty. tookWebDefault
                    // then stops the final write from replacing it with the parameter default.
                    if (parmInfo.sName == "webguid")
                    {
                        if (!htParmValues.ContainsKey(parmInfo.sName) || (htParmValues["webguid"]).ToString().StartsWith("@@"))
                        {
                            string _newValue = "";

                            if (nd.WEBGUID != Guid.Empty)
                            {
                                _newValue = nd.WEBGUID.ToString();
                            }

                            htParmValues["webguid"] = _newValue;
                            tookWebDefault = true;
                        }
                    }

                    // listguid is filled only for LIST or LIB nodes and only when the report gives
                    // no default; for other nodes it ends as "" in the hash.
                    if (parmInfo.sName == "listguid")
                    {
                        if (!htParmValues.ContainsKey(parmInfo.sName) && (String.IsNullOrEmpty(parmInfo.sDefaultValue)))
                        {
                            if (nd.type == "LIST" || nd.type == "LIB")
                            {
                                parmInfo.sDefaultValue = nd.guid.ToString();
                            }
                        }
                    }

                    if (parmInfo.sName == "RootType" && (!htParmValues.ContainsKey(parmInfo.sName))
                        && (String.IsNullOrEmpty(parmInfo.sDefaultValue)))
                    {
                        parmInfo.sDefaultValue = this.sRootType;
                    }

                    // For GETHIDDEN validation, the value comes from the resource named by
                    // sResourceName, replacing any default read from the report.
                    if (parmInfo.sValidationType == "GETHIDDEN")
                    {
                        parmInfo.sDefaultValue = GetResource(parmInfo.sResourceName);
                    }

                    // A default starting with "=Today" becomes today's date in the current
                    // culture's short format, but only when bDirect is true; otherwise the
                    // expression text is stored as it is.
                    if (parmInfo.sDefaultValue != null && parmInfo.sDefaultValue.StartsWith("=Today") && bDirect)
                    {
                        parmInfo.sDefaultValue = DateTime.Today.ToShortDateString();
                    }

                    // A parameter backed by a data set takes its default from the first row's
                    // sSetValue column, overriding every default above; an empty set leaves the
                    // earlier default.
                    if (!String.IsNullOrEmpty(parmInfo.sSetName))
                    {
                        ds = fillDataSet(parmInfo.sSetName);
                        if (ds.ds != null && ds.ds.Tables.Count > 0 && ds.ds.Tables[0].Rows.Count > 0)
                        {
                            row = ds.ds.Tables[0].Rows[0];
                            parmInfo.sDefaultValue = row[parmInfo.sSetValue].ToString();
                        }
                    }

                    // Every reconciled parameter ends with a hash entry, "" when it has no
                    // default, so later steps can read any parameter name without a missing-key
                    // check.
                    if (!tookWebDefault)
                    {
                        if (!String.IsNullOrEmpty(parmInfo.sDefaultValue))
                        {
                            htParmValues[parmInfo.sName] = parmInfo.sDefaultValue;
                        }
                        else
                        {
                            htParmValues[parmInfo.sName] = "";
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Finds the scope node for the page, stores it in page.Properties under CommonScope, and
        /// from it derives RootGuid and RootType for both the fields and htParmValues.
        /// </summary>
        public PTTreeNode PopulateTypeAndGuid(xcPage page)
        {
            PTTreeNode nd = null;
            // The page's own selection is used only when NOMS=true and either DASHBOARD is not
            // "true" or LOCAL is present; otherwise the scope is the common scope of
            // rptSrvc.selection.
            if ((page.Request.QueryString["NOMS"] != null) && (page.Request.QueryString["NOMS"].ToLower() == "true")
                &&  ((page.Request.QueryString["DASHBOARD"] == null) || (page.Request.QueryString["DASHBOARD"].ToLower() != "true")
                || (page.Request.QueryString["LOCAL"] != null)))
            {
                List<PTTreeNode> localselection = Selection1.getSelection(page);
                if (localselection.Count > 0)
                {
                    nd = localselection[0];
                    page.Properties[SelectionCtrlr.CommonScope] = nd;
                }

            }
            else
            {
                nd = SelectionCommonA.getCommonScope(rptSrvc.selection);
                page.Properties[SelectionCtrlr.CommonScope] = nd;
            }

            // Without a node, RootType and RootGuid from the hash (which must hold strings) are
            // tried on the local farm; if that also finds nothing, the farm node is used.
            if (nd == null)
            {
                //have a default selection IF something wrong happens in selectionloading
                bool fillScope = true;
                if (htParmValues.ContainsKey("RootType") && htParmValues.ContainsKey("RootGuid"))
                {
                    var rootType = (String)htParmValues["RootType"];
                    var rootGuid = (string)htParmValues["RootGuid"];
                    nd = SelectionCommonA.GetSelectionNodeMF(SPAccessC.GetFarmId().ToString(), rootType, rootGuid, "", "");
                    fillScope = nd == null;
                }
                if (fillScope)
                    nd = quaveRex.Logic.CommonProcessing.CommonC.getFarmNode();
            }

            // LIST and LIB nodes are reported as their site with type WEB. Other non-container
            // nodes report their SITEGUID under their own type. Containers report their own guid.
            sRootType = nd.type;
            if (nd.type == "LIST" || nd.type == "LIB")
            {
                sRootGuid = nd.SITEGUID.ToString();
                sRootType = "WEB";
            }
            else if (!nd.IsContainer())
            {
                sRootGuid = nd.SITEGUID.ToString();
            }
            else
            {
                sRootGuid = nd.guid.ToString();
            }
            htParmValues["RootGuid"] = sRootGuid;
            htParmValues["RootType"] = sRootType;

            return nd;
        }

        /// <summary>
        /// Prepares the main Telerik report rn: it records the culture and HTTP context, reads the
        /// .trdx and side files, builds xcParms and xcNeededSets, optionally adds config-based
        /// values to htParmValues, and marks the instance initialized. The parameter reader gets
        /// the file name without extension as the ReportAttributes key and rn as the ReportExtra
        /// key; for example rn "xcrUsers" gives "xcrUsers.trdx" and the key "xcrUsers".
        /// </summary>
        public XDocument PreProcessReport(String rn, bool bLoadConfig)
        {
            sCulture = Thread.CurrentThread.CurrentCulture.Name;
            m_Context = HttpContext.Current;

            string RepFileName;
            XDocument reportDoc;
            XDocument reportExt;
            XDocument reportAttr;
            // read Report File
            ReadTelerikReportFiles(rn, out RepFileName, out reportDoc, out reportExt, out reportAttr);
            //identifying the visible parameters and the details for each
            readTelerikReportParameters(reportDoc, reportExt, reportAttr, RepFileName.Replace(".trdx",""),rn);

            //identifying the queries that need to be performed to get the DataSets for the report
            identifyTelerikDataSets(reportDoc);
            // reportName is set only after the readers, which receive their names through
            // arguments.
            reportName = rn;
            reportFileName = RepFileName;

            // Passing setHash true and setDef false adds config values such as isCached to
            // htParmValues without changing any parameter defaults.
            if (bLoadConfig)
            {
                LoadValuesFromConfig(true, false);
            }

            initialized = true;
            return reportDoc;
        }

        /// <summary>
        /// Same preparation as PreProcessReport for a sub-report, but it sets neither reportName
        /// nor the initialized flag and loads no config values; CreateReportInstanceSource sets
        /// reportName itself.
        /// </summary>
        public XDocument PreProcessTelerikSubReport(String reportName)
        {
            sCulture = Thread.CurrentThread.CurrentCulture.Name;
            m_Context = HttpContext.Current;

            string RepFileName;
            XDocument reportDoc;
            XDocument reportExt;
            XDocument reportAttr;
            // read Telerik Report File
            ReadTelerikReportFiles(reportName, out RepFileName, out reportDoc, out reportExt, out reportAttr);
            //identifying the visible parameters and the details for each
            readTelerikReportParameters(reportDoc, reportExt, reportAttr, RepFileName.Replace(".trdx", ""), reportName);

            //identifying the queries that need to be performed to get the DataSets for the report
            identifyTelerikDataSets(reportDoc);

            return reportDoc;
        }

        /// <summary>
        /// Loads an .rdlc report and ReportExtra.xml from the Reports folder. ".rdlc" is added when
        /// the name lacks it, checked case-insensitively, and rfn returns the resulting file name.
        /// </summary>
        public static void ReadReportFiles(string ReportName, out string rfn, out XDocument reportDoc, out XDocument reportExt)
        {
            string serverreportfile = "";
            string reportextfile = "";

            if (!ReportName.ToLower().EndsWith(".rdlc"))
            {
                rfn = ReportName + ".rdlc";
            }
            else
            {
                rfn = ReportName;
            }
            // Without an HTTP context, no path is mapped and both paths stay empty.
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                serverreportfile = CoreCommon.getMappedPath(@"Reports\" + rfn, context);
                reportextfile = CoreCommon.getMappedPath(@"Reports\ReportExtra.xml", context);
            }
            //tricky because there might not be rights to see the file 
            XDocument xrdoc = null;
            XDocument xrext = null;
            // The files are loaded with elevated privileges, since the calling user may not be
            // allowed to read them.
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                xrdoc = XDocument.Load(serverreportfile);
                xrext = XDocument.Load(reportextfile);
            });
            reportDoc = xrdoc;
            reportExt = xrext;
        }

        /// <summary>
        /// True when a .trdx for the report exists under Reports\Telerik. ".rdlc" is swapped for
        /// ".trdx", and ".trdx" is appended when absent, so "xcrUsers" and "xcrUsers.rdlc" both
        /// check xcrUsers.trdx. Without an HTTP context the path stays empty and File.Exists
        /// returns false.
        /// </summary>
        public static bool AreWeUsingTelerkReport(string ReportName)
        {
            HttpContext context = HttpContext.Current;
            string serverreportfile = "";
            if (context != null)
            {
                serverreportfile = CoreCommon.getMappedPath(@"Reports\Telerik\" + ReportName.Replace(".rdlc",".trdx"), context);
                if (!serverreportfile.Contains(".trdx"))
                    serverreportfile+=(".trdx");
            }
            return File.Exists(serverreportfile);
        }

        /// <summary>
        /// Loads the .trdx, ReportExtra.xml and ReportAttributes.xml with elevated privileges. rfn
        /// returns the .trdx file name: "xcrUsers.rdlc" becomes "xcrUsers.trdx", and a name with no
        /// .trdx ending gets ".trdx" appended to the original name.
        /// </summary>
        public static void ReadTelerikReportFiles(string ReportName, out string rfn, out XDocument reportDoc, out XDocument reportExt,out XDocument reportAttr)
        {
            string serverreportfile = "";
            string reportextfile = "";
            string reportattrfile = "";

           rfn = ReportName.Replace(".rdlc",".trdx");
            
            // The ending test ignores case while the replacement above does not, so "x.RDLC" fails
            // the test and becomes "x.RDLC.trdx".
            if (!rfn.ToLower().EndsWith(".trdx"))
            {
                rfn = ReportName + ".trdx";
            }
            
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                serverreportfile = CoreCommon.getMappedPath(@"Reports\Telerik\" + rfn, context);
                reportextfile = CoreCommon.getMappedPath(@"Reports\ReportExtra.xml", context);
                reportattrfile = CoreCommon.getMappedPath(@"Reports\ReportAttributes.xml", context);
            }
            //tricky because there might not be rights to see the file 
            XDocument xrdoc = null;
            XDocument xrext = null;
            XDocument xrattr = null;
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                xrdoc = XDocument.Load(serverreportfile);
                xrext = XDocument.Load(reportextfile);
                xrattr = XDocument.Load(reportattrfile);
                                
            });
           
            reportDoc = xrdoc;
            reportExt = xrext;
            reportAttr = xrattr;
        }

        /// <summary>
        /// Maps the name under Reports\Telerik; without an HTTP context, the relative path is
        /// returned unmapped.
        /// </summary>
        public string GetFullTelerikReportPath(string reportName)
        {
            string serverreportPath = string.Empty;
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                serverreportPath = CoreCommon.getMappedPath(@"Reports\Telerik\" + reportName, context);
            }
            else
            {
                serverreportPath = @"Reports\Telerik\" + reportName;
            }
            return serverreportPath;

        }
        
        /// <summary>
        /// Pages only the xcuserrights and storage_virtualserversds tables (names compared
        /// case-insensitively), and only when paging is on and the table has rows; other tables are
        /// returned unchanged.
        /// </summary>
        private DataTable FilterDataTable(DataTable dt)
        {
            if (reportPaging && (dt.TableName.ToLower() == "xcuserrights" || dt.TableName.ToLower() == "storage_virtualserversds") && dt.Rows.Count > 0)
            {
                DataTable dtOriginal;
                dtOriginal = dt.Copy();

                // Example: 600 rows give 3 pages; page 3 skips 500 rows and takes the last 100.
                // reportPageCounter must lie between 1 and reportTotalPages, because a page with
                // no rows leaves CopyToDataTable an empty sequence, which makes it throw.
                int pageSize = 250;
                reportTotalPages = (int)(Math.Ceiling((double)(dtOriginal.Rows.Count) / pageSize));
                int skipRows = (reportPageCounter - 1);
               
                DataView dv = new DataView(dt);
                bool blnCanSort = true;
                // Rows are sorted by WAPGUID and WEBURL before paging only when both columns
                // exist, so each page is a stable slice; otherwise the table's own order is used.
                if (!dt.Columns.Contains("WAPGUID") || !dt.Columns.Contains("WEBURL")) blnCanSort = false;
                if (blnCanSort) dv.Sort = "WAPGUID, WEBURL";

                return dv.ToTable(dt.TableName, false).Rows.Cast<DataRow>().Skip(skipRows * pageSize).Take(pageSize).CopyToDataTable();
                 
            }
            return dt;


        }

        /// <summary>
        /// Picks the style sheet file name for a report path, which must contain Reports\Telerik\
        /// because Substring fails when IndexOf returns -1. CustomReportStyleSheet.Xml wins when it
        /// exists in the folder above Reports; for "&lt;root&gt;\Reports\Telerik\x.trdx" the check
        /// is "&lt;root&gt;\CustomReportStyleSheet.Xml". Only the file name is returned.
        /// </summary>
        private string GetReportStyleSheet(string sReportName)
        {
            int iPos = sReportName.IndexOf("Reports\\Telerik\\");
          
            string sPath = sReportName.Substring(0, iPos);
            string sStyleSheet = "ReportStyleSheet.Xml";
            if (File.Exists(sPath + "CustomReportStyleSheet.Xml"))
                sStyleSheet = "CustomReportStyleSheet.Xml";

            return sStyleSheet;
        }
        /// <summary>
        /// Subreport event handler for telerik subreports
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SubReport_NeedDataSource(object sender, EventArgs e)
        {
            // The sub-report instance is found by name among the prepared TelerikSubReports; the
            // first match fills itself, and a sub-report with no prepared instance gets no data
            // from here.
            Telerik.Reporting.Processing.SubReport subReport = (Telerik.Reporting.Processing.SubReport)sender;

            foreach (xcReportData repdata in TelerikSubReports)
            {
                if (repdata.reportName == subReport.Name)
                {
                    repdata.processTelerikSubReport(subReport);
                    break;
                }
            }

        }

        /// <summary>
        /// The Telerik report at reportPath, ready to render with the data sets filled so far: the
        /// xcHeadings set feeds the report, every other set the crosstab whose data source bears its
        /// name; sub-reports fill their own data when they ask for it (SubReport_NeedDataSource).
        /// A scheduled run renders every row; only the viewer pages the large tables.
        /// </summary>
        public InstanceReportSource CreateReportInstanceSource(string reportPath, List<ReportParameter> parameters, bool isScheduled)
        {
            // The fields used here were filled earlier by PreProcessReport and the fill methods;
            // this method only binds data and does not query.
            if (isScheduled)
            {
                reportPaging = false;
            }
            Telerik.Reporting.Report report = GetDeserializeTelerikReport(reportPath);

            Dictionary<string, DataTable> reportTables = new Dictionary<string, DataTable>();
            DataSet dsReport = new DataSet("ReportHeadings");
            // Each table is paged if needed and then copied, because a DataTable can belong to
            // only one DataSet and the originals still belong to their sets in xcSets.
            foreach (KeyValuePair<string, DataTable> table in GetDataTablesFromDataSets())
            {
                DataTable dt = FilterDataTable(table.Value).Copy();
                reportTables.Add(table.Key, dt);
                dsReport.Tables.Add(dt);
            }
            // The report itself is bound to xcHeadings through an ObjectDataSource over the
            // combined DataSet; if there is no xcHeadings table, the report keeps the data source
            // from its file.
            if (reportTables.ContainsKey("xcHeadings"))
            {
                ObjectDataSource objDataSource = new ObjectDataSource();
                objDataSource.DataSource = dsReport;
                objDataSource.DataMember = "xcHeadings";
                report.DataSource = objDataSource;
            }
            // Crosstabs are rebound straight to the table whose key equals their
            // ObjectDataSource's name; crosstabs with other sources or unknown names keep theirs.
            foreach (DataItem dataItem in report.Items.Find(typeof(Crosstab), true))
            {
                ObjectDataSource ods = dataItem.DataSource as ObjectDataSource;
                if (ods != null && reportTables.ContainsKey(ods.Name))
                {
                    dataItem.DataSource = reportTables[ods.Name];
                }
            }

            // One new xcReportData per sub-report, sharing this run's selection. Its parameters
            // and needed sets are read now, and its data is filled only when NeedDataSource fires.
            TelerikSubReports.Clear();
            foreach (Telerik.Reporting.SubReport subReport in report.Items.Find(typeof(Telerik.Reporting.SubReport), true))
            {
                xcReportData subData = new xcReportData();
                subData.PreProcessTelerikSubReport(subReport.Name);
                subData.reportName = subReport.Name;
                subData.rptSrvc.selection = rptSrvc.selection;
                TelerikSubReports.Add(subData);
                subReport.NeedDataSource += SubReport_NeedDataSource;
            }

            // The report's own style sheets are replaced by the one chosen by GetReportStyleSheet.
            report.ExternalStyleSheets.Clear();
            report.ExternalStyleSheets.Add(new Telerik.Reporting.Drawing.ExternalStyleSheet(GetReportStyleSheet(reportPath)));

            InstanceReportSource reportSource = new InstanceReportSource();
            reportSource.ReportDocument = report;
            foreach (ReportParameter parameter in parameters)
            {
                reportSource.Parameters.Add(parameter.Name, parameter.Value);
            }
            return reportSource;
        }
        /// <summary>
        /// deserialize telerik trdx report
        /// </summary>
        /// <param name="reportName"></param>
        /// <returns></returns>
        public Telerik.Reporting.Report GetDeserializeTelerikReport(string reportName)
        {
           
            // Reads the .trdx with whitespace ignored; the cast throws if the file's root item is
            // not a Report.
            Telerik.Reporting.Report newReport = new Telerik.Reporting.Report();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            using (System.Xml.XmlReader rdr = System.Xml.XmlReader.Create(reportName, settings))
            {
                newReport = (Telerik.Reporting.Report)new Telerik.Reporting.XmlSerialization.ReportXmlSerializer().Deserialize(rdr);

            }
            return newReport;
        }
        /// <summary>
        /// deserialize telerik trdx subreport
        /// </summary>
        /// <param name="reportName"></param>
        /// <returns></returns>
        public Telerik.Reporting.SubReport GetDeserializeTelerikSubReport(string reportName)
        {
            // Same as GetDeserializeTelerikReport, for a file whose root item is a SubReport.
            Telerik.Reporting.SubReport newReport = new Telerik.Reporting.SubReport();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            using (System.Xml.XmlReader rdr = System.Xml.XmlReader.Create(reportName, settings))
            {
                newReport = (Telerik.Reporting.SubReport)new Telerik.Reporting.XmlSerialization.ReportXmlSerializer().Deserialize(rdr);

            }
            return newReport;
            
        }

        /// <summary>
        /// returns a dictionary of datatable which is sets up for the report from telerik subreport
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, DataTable> GetDataTablesFromDataSets()
        {
            // Keys the tables by name for binding. The first table of each set is renamed in place
            // to the set's name, and any extra tables keep their own names: set "UsersDS" with
            // tables "Table" and "Table1" gives the keys "UsersDS" and "Table1". Names must be
            // unique across all sets, because Dictionary.Add throws on a duplicate.
            Dictionary<string, DataTable> reportTables = new Dictionary<string, DataTable>();
            for (int i = 0; i < xcSets.Count; i++)
            {
                xcPopulatedDataSet ds = xcSets[i];
                if (ds.ds != null && ds.ds.Tables.Count > 0)
                {
                    ds.ds.Tables[0].TableName = ds.setName;
                    reportTables.Add(ds.setName, ds.ds.Tables[0]);
                    //if this data set has multiple tables as a result.
                    if (ds.ds.Tables.Count > 1)
                    {
                        for (int j = 1; j < ds.ds.Tables.Count; j++)
                            reportTables.Add(ds.ds.Tables[j].TableName, ds.ds.Tables[j]);
                    }
                }
            }
            return reportTables;
        }

        /// <summary>
        /// converts from dataset to populated dataset
        /// </summary>
        /// <param name="dataset"></param>
        /// <returns></returns>
        public xcPopulatedDataSet ConvertDataSetToPopulateDataSet(DataSet dataset)
        {
            // The set's name is taken from the DataSet's own DataSetName.
            return new xcPopulatedDataSet
                 {
                     ds = dataset,
                     setName = dataset.DataSetName
                 };
        }
        /// <summary>
        /// apply data sources to telerik sub reports
        /// </summary>
        /// <param name="subReport"></param>
        public void ApplyDataToTelerikSubReport(Telerik.Reporting.Processing.SubReport subReport)
        {
            //three options: use currentFarm, FarmGUID is getting send in htParam and is MF,or execute a data Contract for all the requested farms
            string farmGuid = GetFarmGuid();
            // Data comes from three places: the home farm (or an empty farm id) runs fillDataSets
            // here, while any other farm gets a one-time job run through FillDataSetsMF with
            // "DataSet", so errors are rethrown. Only the first selected node of that farm is
            // sent, and the selection must hold one, or First throws.
            IEnumerable<DataTable> selectedTables;
            DataSet dsOld;
            if (farmGuid == "" || SPAccessA.IsHomeFarm(farmGuid))
            {
                fillDataSets();
            }
            else
            {
                xcJobDataContract job = CreateJobContract(farmGuid);
                List<PTTreeNode> selection = new List<PTTreeNode>();
                selection.Add(rptSrvc.selection.Where(node=>node.FARMGUID.ToString() == farmGuid).ToList().First());
                FillDataSetsMF(job, selection, "DataSet");
            }
            Dictionary<string, DataTable> reportTables = GetDataTablesFromDataSets();
            selectedTables = reportTables.Select(reptable => reptable.Value).ToList();
            dsOld = new DataSet("ReportHeadings");
            foreach (DataTable dt in selectedTables)
            {
                dsOld.Tables.Add(dt.Copy());
            }


            if (reportTables.ContainsKey("xcHeadings"))
            {
                Telerik.Reporting.ObjectDataSource objDataSource = new Telerik.Reporting.ObjectDataSource();
                objDataSource.DataSource = dsOld;
                objDataSource.DataMember = "xcHeadings";
                subReport.InnerReport.DataSource = objDataSource;
            }
            // Crosstabs in the inner report definition are bound to the stored tables themselves,
            // while the report data source uses the copies in dsOld, since a table can sit in only
            // one DataSet.
            foreach (Telerik.Reporting.DataItem dataItem in subReport.InnerReport.ItemDefinition.Items.Find(typeof(Telerik.Reporting.Crosstab), true))
            {
                Telerik.Reporting.ObjectDataSource ods = dataItem.DataSource as Telerik.Reporting.ObjectDataSource;
                if (ods != null)
                {
                    if (reportTables.ContainsKey(ods.Name))
                    {
                        dataItem.DataSource = reportTables[ods.Name];
                    }
                }
            }

            // In pure mode, the sub-report's style sheet is replaced by ReportStyleSheet.Xml from
            // the home farm's layouts folder.
            if (CoreCommon.isPureSP)
            {
                subReport.InnerReport.ItemDefinition.Report.ExternalStyleSheets.Clear();
                subReport.InnerReport.ItemDefinition.Report.ExternalStyleSheets.Add(new Telerik.Reporting.Drawing.ExternalStyleSheet(CoreCommon.GetHomeFarmUrl() + CoreCommon.FSLayoutsBelvovan() + "ReportStyleSheet.Xml"));
            }
        }
        /// <summary>
        /// a helper method for setup the subreport
        /// </summary>
        /// <param name="subReport"></param>
        public void processTelerikSubReport(Telerik.Reporting.Processing.SubReport subReport)
        {
                /* if this telerik subreport is part of a real-time report: 
                   * the parameters are already filled 
                   */
                PropertyDict innerParams = new PropertyDict();
                // Collects the values the sub-report received at render time, keyed by parameter
                // name; each entry must have a non-null value for ToString.
                foreach (var param in subReport.InnerReport.Parameters)
                {
                    if (param.Key != null)
                    {
                        innerParams.Add(param.Key, param.Value.Value.ToString());
                    }
                }
                xcParameterInfo parmInfo = new xcParameterInfo();
                // Marking the run as scheduled makes RunningAync false, so fillDataSets really
                // queries instead of taking the async shortcut.
                rptSrvc.isFromScheduler = true;
                // The hash is rebuilt from scratch and holds only the sub-report's declared
                // parameters that arrived with a value.
                htParmValues.Clear();
                for (int i = 0; xcParms.Count > i; i++)
                {
                    parmInfo = new xcParameterInfo();
                    parmInfo = xcParms[i];

                    if (innerParams.ContainsKey(parmInfo.sName))
                    {
                        if (innerParams[parmInfo.sName] != null)
                        {
                            htParmValues[parmInfo.sName] = innerParams[parmInfo.sName].ToString();
                        }
                    }
                }

                //clear datasets
                xcSets.Clear();

                ApplyDataToTelerikSubReport(subReport);
            
        }

        /// <summary>
        /// Exports as if called from the scheduler.
        /// </summary>
        public void ExportReport2CSV(ref byte[] bytesOut, StringBuilder dataToExport, string sPhysFileName)
        {
            ExportReport2CSV(ref bytesOut, dataToExport, sPhysFileName, true);
        }

        /// <summary>
        /// Writes every result set (parameter sets excluded) to CSV through ExportDataTable2CSV. A
        /// set with several tables writes each under its table name, and a single-table set writes
        /// under the set name.
        /// </summary>
        public void ExportReport2CSV(ref byte[] bytesOut, StringBuilder dataToExport, string sPhysFileName, bool isFromScheduler)
        {
            // An empty CSVDELIMITER setting means a comma and "TAB" in any case means a tab
            // character; any other value, such as ";", is used as it is.
            string sDelimiter = LibCommon.getAppSettings("CSVDELIMITER");
            if (sDelimiter == "")
            {
                sDelimiter = ",";
            }
            else if (sDelimiter.ToUpper() == "TAB")
            {
                sDelimiter = "\t";
            }

            foreach (xcPopulatedDataSet row in xcSets)
            {
                if (CPReportsCommon.IsReportResultDS(row, ParameterDatasets))
                {
                    if (row.ds.Tables.Count > 1)
                    {
                        for (int i = 0; i < row.ds.Tables.Count; i++)
                        {
                            CPReportsCommon.ExportDataTable2CSV(ref bytesOut, dataToExport, row.ds.Tables[i], row.ds.Tables[i].TableName, sDelimiter, sPhysFileName, isFromScheduler);
                        }
                    }
                    else
                    {
                        CPReportsCommon.ExportDataTable2CSV(ref bytesOut, dataToExport, row.ds.Tables[0], row.setName, sDelimiter, sPhysFileName, isFromScheduler);
                    }
                }
            }
        }

        /// <summary>
        /// Same set selection and naming as the CSV export, writing each table to the list
        /// sListName on sSiteUrl.
        /// </summary>
        public void ExportReport2SPList(string sSiteUrl, string sListName, bool includeTimeStamp, bool useVersioning)
        {
            foreach (xcPopulatedDataSet row in xcSets)
            {
                if (CPReportsCommon.IsReportResultDS(row, ParameterDatasets))
                {
                    if (row.ds.Tables.Count > 1)
                    {
                        for (int i = 0; i < row.ds.Tables.Count; i++)
                        {
                            CPReportsCommon.ExportDataTable2SPList(row.ds.Tables[i], sSiteUrl, sListName, row.ds.Tables[i].TableName, includeTimeStamp, useVersioning);
                        }
                    }
                    else
                    {
                        CPReportsCommon.ExportDataTable2SPList(row.ds.Tables[0], sSiteUrl, sListName, row.setName, includeTimeStamp, useVersioning);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the names the exports would use: every table name of a multi-table result set,
        /// or the set name of a single-table one.
        /// </summary>
        public List<string> GetDSNames()
        {
            List<string> dsNameList = new List<string>();
            foreach (xcPopulatedDataSet row in xcSets)
            {
                if (CPReportsCommon.IsReportResultDS(row, ParameterDatasets))
                {
                    if (row.ds.Tables.Count > 1)
                    {
                        for (int i = 0; i < row.ds.Tables.Count; i++)
                        {
                            dsNameList.Add(row.ds.Tables[i].TableName);
                        }
                    }
                    else
                    {
                        dsNameList.Add(row.setName);
                    }
                }
            }
            return dsNameList;
        }

        /// <summary>
        /// Looks in every set, parameter sets included. A multi-table set is searched by table name
        /// and yields a new DataSet holding a copy of that table. A single-table set matches on its
        /// set name and is returned as the stored DataSet itself, so changes to it reach xcSets.
        /// Returns null when nothing matches.
        /// </summary>
        public DataSet GetDSByName(string DSName)
        {
            foreach (xcPopulatedDataSet row in xcSets)
            {
                if (row.ds.Tables.Count > 1)
                {
                    for (int i = 0; i < row.ds.Tables.Count; i++)
                    {
                        if (row.ds.Tables[i].TableName == DSName)
                        {
                            DataSet ds = new DataSet(DSName);
                            DataTable dt = row.ds.Tables[i].Copy();
                            ds.Tables.Add(dt);
                            return ds;
                        }
                    }
                }
                else if (row.setName == DSName)
                {
                    return row.ds;
                }
            }
            return null;
        }

        /// <summary>
        /// True only when sHtKey exactly matches the name of a parameter in xcParms; callers use it
        /// to drop hash keys the report does not declare.
        /// </summary>
        public bool CheckNonParametersFromHT(string sHtKey)
        {
            bool answer = false;
            xcParameterInfo foo1 = new xcParameterInfo();
            for (int i = 0; xcParms.Count > i; i++)
            {
                if (xcParms[i].sName == sHtKey)
                {
                    answer = true;
                }
            }
            return answer;
        }

        /// <summary>
        /// Copies the query string into a new dictionary. Values are HTML-decoded, but a value
        /// containing "%" is URL-decoded from the raw text instead, so "a%20b" becomes "a b".
        /// </summary>
        public PropertyDict LoadQueryString(xcPage page)
        {
            PropertyDict htQS = new PropertyDict();
            foreach (string sKey in page.Request.QueryString.Keys)
            {
                if (sKey != null)
                {
                    string qsValue = HttpUtility.HtmlDecode(page.Request.QueryString[sKey].ToString());
                    if (qsValue.Contains("%"))
                    {
                        qsValue = HttpUtility.UrlDecode(page.Request.QueryString[sKey].ToString());
                    }
                    htQS.Add(sKey, qsValue);
                  }
            }

            // A drill-through into xcrRightsBySiteUser or xcrRightsByUserSite clears webguid, so
            // that report is not narrowed to one web.
            bool isDrillRep = htQS.ContainsKey("DrillThruReport") ? htQS["DrillThruReport"].ToString().ToLower() == "true" : false;
            bool isUserAffectWithWeb = htQS.ContainsKey("REPORT") ? (htQS["REPORT"].ToString() == "xcrRightsBySiteUser" ||
                htQS["REPORT"].ToString() == "xcrRightsByUserSite") : false;
            if (isDrillRep && isUserAffectWithWeb &&
                htQS.ContainsKey("webguid"))
            {
                htQS["webguid"] = string.Empty;
            }

            // Dashboards send WebGuid; a lowercase webguid copy is added, the name the parameters
            // read.
            if (htQS.ContainsKey("WebGuid") && (page.Request.QueryString["DASHBOARD"] != null
                && page.Request.QueryString["DASHBOARD"].ToLower() == "true"))
            {
                htQS.Add("webguid", htQS["WebGuid"]);
            }

            // A local dashboard call is turned into a WEB root: RootGuid takes SiteGuid and
            // webguid takes TopGuid, and the three source keys are then removed.
            if ((page.Request.QueryString["DASHBOARD"] != null) && (page.Request.QueryString["DASHBOARD"].ToLower() == "true") && (page.Request.QueryString["LOCAL"] != null))
            {
                htQS["RootType"] = "WEB";
                htQS["RootGuid"] = htQS["SiteGuid"];
                htQS["webguid"] = htQS["TopGuid"];
                htQS.Remove("TopType");
                htQS.Remove("TopGuid");
                htQS.Remove("SiteGuid");
            }

            return htQS;
        }

        /// <summary>
        /// this function applies the values in the web.config to the selected report
        /// called for Scheduler, it still applies a default value for the hashtable
        /// but always passes false to the report parameters
        ///     that way the individual report can be passed parameters with the scheduler that are different than the web.config
        /// but for online, the defaults go on the report parameters and to the hashtable
        ///     that way the individual report defaults to the web.config
        /// </summary>
        /// <param name="setHash"></param>
        /// <param name="setDef"></param>
        public void LoadValuesFromConfig(bool setHash, bool setDef)
        {
            // Each appearance setting is added only when it is non-empty and the hash lacks the
            // key, so values already in htParmValues win over web.config.
            string groupColor,
                headerColor,
                headerFontColor,
                fontSize,
                showadgroups,
                bapreventrealtime;
            groupColor = CoreCommon.xc2string(LibCommon.getAppSettings("GROUPCOLOR"));
            headerColor = CoreCommon.xc2string(LibCommon.getAppSettings("HEADERCOLOR"));
            headerFontColor = CoreCommon.xc2string(LibCommon.getAppSettings("HEADERFONTCOLOR"));
            fontSize = CoreCommon.xc2string(LibCommon.getAppSettings("FONTSIZE"));
            showadgroups = CoreCommon.xc2string(LibCommon.getAppSettings("SHOWADGROUPS"));
            bapreventrealtime = CoreCommon.xc2string(LibCommon.getAppSettings("BAPreventRealTime"));

            bool getFromWeb = true;

            if (!string.IsNullOrEmpty(groupColor) && !htParmValues.ContainsKey("GroupColor"))
            {
                htParmValues.Add("GroupColor", groupColor);
            }

            if (!string.IsNullOrEmpty(fontSize) && !htParmValues.ContainsKey("FontSize"))
            {
                htParmValues.Add("FontSize", fontSize);
            }

            if (!string.IsNullOrEmpty(headerColor) && !htParmValues.ContainsKey("HeaderColor"))
            {
                htParmValues.Add("HeaderColor", headerColor);
            }

            if (!string.IsNullOrEmpty(headerFontColor) && !htParmValues.ContainsKey("HeaderFontColor"))
            {
                htParmValues.Add("HeaderFontColor", headerFontColor);
            }

            if (!string.IsNullOrEmpty(showadgroups) && !htParmValues.ContainsKey("ShowADGroups"))
            {
                htParmValues.Add("ShowADGroups", showadgroups);
            }

            if (!string.IsNullOrEmpty(bapreventrealtime) && !htParmValues.ContainsKey("BAPreventRealTime"))
            {
                htParmValues.Add("BAPreventRealTime", bapreventrealtime);
            }

            //set the cachedrep value to match the web.config setting
            if (CheckConfigValuesAreThere())
            {
                getFromWeb = GetConfigCachedrepValue();
                if (setHash && !htParmValues.ContainsKey("isCached"))
                {
                    htParmValues.Add("isCached", getFromWeb);
                }


                // With setDef, a visible isCached parameter defaults to "true" or "false" from
                // CACHEDREP, and UniquePerm takes SHOWUNIQUEPERMONLY only when that text parses as
                // a boolean.
                if (setDef)
                {
                    foreach (var info in xcParms)
                    {
                        if (info.sName == "isCached" && !info.bHidden)
                        {
                            info.sDefaultValue = getFromWeb.ToString().ToLower();
                        }
                        else if (info.sName == "UniquePerm")
                        {
                            string pvalue = LibCommon.getAppSettings("SHOWUNIQUEPERMONLY");
                            bool reply = true;
                            if (pvalue != "")
                                if (Boolean.TryParse(pvalue, out reply))
                                    info.sDefaultValue = reply.ToString();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// True when at least one of the two settings is non-empty.
        /// </summary>
        bool CheckConfigValuesAreThere()
        {
            return !(LibCommon.getAppSettings("SHOWUNIQUEPERMONLY") == "")
                ||
                !(LibCommon.getAppSettings("CACHEDREP") == "");
        }

        /// <summary>
        /// Reads CACHEDREP through the GetBool extension.
        /// </summary>
        bool GetConfigCachedrepValue()
        {
            return LibCommon.getAppSettings("CACHEDREP").GetBool();
        }

        /// <summary>
        /// Passes the date to SchedulingCommon.ConvertDateToYYYYMMDD.
        /// </summary>
        public string ConvertDateToYYYYMMDD(DateTime InDate)
        {
            return SchedulingCommon.ConvertDateToYYYYMMDD(InDate);
        }

        /// <summary>
        /// turnReportHashtableIntoXML uses this for its date parameters.
        /// </summary>
        public string ConvertStringDateToYYYYMMDD(string sInDate)
        {
            return SchedulingCommon.ConvertStringDateToYYYYMMDD(sInDate);
        }

        /// <summary>
        /// Builds a query string from the declared parameters in htParmValues: RootType and
        /// RootGuid go first as TopType and TopGuid, then the other parameters, then fixed options
        /// that depend on bForSSRS. Example with bForSSRS false:
        /// "&amp;TopType=WEB&amp;TopGuid=g&amp;User=x&amp;DASHBOARD=true&amp;rc:DocMap=false".
        /// </summary>
        public string MakeParameterQueryStringFromHT(bool bForSSRS)
        {
            string topBit = "";
            string midBit = "";
            string colorBit = "";
            string finalBit = "";

            if (bForSSRS)
            {
                finalBit = "&rc:DocMap=false&rc:Parameters=false&rc:LinkTarget=_blank";
            }
            else
            {
                finalBit = "&DASHBOARD=true&rc:DocMap=false";
            }


            string paramName = "";
            string paramValue = "";
            bool skipTbl = false;
            foreach (KeyValuePair<string, object> kvp in htParmValues)
            {
                paramName = kvp.Key.ToString();
                if (kvp.Value == null)
                {
                    paramValue = "";
                }
                else
                {
                    // Values pass through EncodeJavaScriptString; a null value becomes an empty
                    // string.
                    paramValue = CPExtensions.EncodeJavaScriptString(kvp.Value.ToString());
                }



                // Keys that are not declared parameters are skipped. The four appearance keys,
                // RootType, RootGuid, SessionId and DASHBOARD never reach the middle part, because
                // skipTbl is reset after each key.
                if (CheckNonParametersFromHT(paramName))
                {
                    if (paramName == "HeaderColor" || paramName == "FontSize" || paramName == "HeaderFontColor" || paramName == "GroupColor")
                    {
                        colorBit = colorBit + "&" + paramName + "=" + paramValue;
                        skipTbl = true;
                    }

                    if (paramName == "RootType")
                    {
                        topBit = topBit + "&" + "TopType=" + paramValue;
                        skipTbl = true;
                    }

                    if (paramName == "RootGuid")
                    {
                        topBit = topBit + "&" + "TopGuid=" + paramValue;
                        skipTbl = true;
                    }

                    if (paramName == "SessionId" || paramName == "DASHBOARD")
                    {
                        skipTbl = true;
                    }

                    if (!skipTbl)
                    {
                        midBit = midBit + "&" + paramName + "=" + paramValue;
                    }

                }
                skipTbl = false;
            }

            return topBit + midBit + finalBit;

        }

        /// <summary>
        /// Static and shared by every instance; created on first use of ResourceManager.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // Resources come from the "Resources.Reports" set in the App_GlobalResources
                    // assembly.
                    resourceMan = new global::System.Resources.ResourceManager("Resources.Reports", global::System.Reflection.Assembly.Load("App_GlobalResources"));
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Culture for GetResource; null until InitCulture sets it.
        /// </summary>
        public CultureInfo resourceCulture = null;

        /// <summary>
        /// An empty culture name falls back to "en-US". Setting the thread culture as well changes
        /// how ReconcileParmsAndHash formats "=Today" defaults.
        /// </summary>
        protected void InitCulture(string sCulture)
        {
            if (String.IsNullOrEmpty(sCulture))
            {
                sCulture = "en-US";
            }
            resourceCulture = new CultureInfo(sCulture);
            Thread.CurrentThread.CurrentCulture = resourceCulture;
        }

        /// <summary>
        /// Reads a drop-down's value: the selected item's value, or the typed text when nothing is
        /// selected. An empty value falls back to the display text. The values "NONE", the
        /// localized Select and ALL texts, and the empty GUID all mean no choice and return "". For
        /// TopMode, the display text also goes into TypeLabel, and for AsOfDate (when the report
        /// has AsOfLabel) into AsOfLabel. Example: item value "NONE" with text "None" on TopMode
        /// returns "" and stores TypeLabel "None".
        /// </summary>
        public string GetDDvalue(xcDropDownList ctrldd)
        {
            string answer = "";
            string alt_answer = "";
            if (ctrldd.SelectedItem == null)
            {
                answer = ctrldd.Text;
                alt_answer = answer;
            }
            else
            {
                answer = ctrldd.SelectedItem.Value;
                alt_answer = ctrldd.SelectedItem.Text;
            }
            if (String.IsNullOrEmpty(answer))
            {
                answer = alt_answer;
            }
            else
            {
                if ((answer == "NONE") || (answer == xcAdminResources.Select) || (answer == xcAdminResources.ALL) || (answer == Guid.Empty.ToString()))
                {
                    answer = "";
                }
            }
            if (ctrldd.ID == "TopMode")
            {
                htParmValues["TypeLabel"] = alt_answer;
            }
            else if (ctrldd.ID == "AsOfDate" && containsAsOfLabel)
            {
                htParmValues["AsOfLabel"] = alt_answer;
            }
            return answer;
        }

        /// <summary>
        /// Narrows rptSrvc.selection to a drill-down target. With no list, the target is a node of
        /// RootType; only an empty listguid counts as no list, so null takes the list branch. For
        /// WEB, webguid is the node looked up and RootGuid is passed as the wapguid argument; for
        /// FARM the farm guid is used.
        /// </summary>
        public void ShrinkSelection4DrillDown(string farmguid, string RootType, string RootGuid, string webguid, string listguid)
        {
            string sitegu = RootGuid;
            string wapguid = null;
            if (RootType == "WEB")
            {
                sitegu = webguid;
                wapguid = RootGuid;
            }
          
            if (listguid == "")
            {
                if (RootType == "FARM")
                {
                    sitegu = farmguid;
                }
                PTTreeNode newnd = SelectionCommonA.GetSelectionNodeMF(farmguid, RootType, sitegu, wapguid, webguid);
                // If the target cannot be found, the selection is left unchanged.
                if (newnd == null)
                {
                    return;
                }

                newnd.AllChildren = newnd.IsContainer();

                if (rptSrvc.selection == null || rptSrvc.selection.Count == 0)
                {
                    rptSrvc.selection = new List<galsaRio.Logic.PTTreeNode> { newnd };
                    return;
                }
                // The target replaces the selection only when it lies under some selected node, or
                // when both are WEB nodes of the same farm and site and the selected one includes
                // all children. As a side effect, FARM nodes in the selection get FARMGUID set to
                // their own guid.
                bool isChildOf = false;
                foreach (PTTreeNode nd in rptSrvc.selection)
                {
                    if (!isChildOf)
                    {
                        if (nd.type == "FARM") nd.FARMGUID = nd.guid;
                        isChildOf = newnd.isNodeAChildOf(nd);
                        if (!isChildOf && nd.type == "WEB" && newnd.type == "WEB" && 
                            nd.AllChildren &&
                            nd.FARMGUID == newnd.FARMGUID && nd.SITEGUID == newnd.SITEGUID)
                        {
                            isChildOf = true;
                        }
                    }
                }
                if (isChildOf)
                {
                    rptSrvc.selection = new List<galsaRio.Logic.PTTreeNode> { newnd };
                    return;
                }
            }
            else
            {
                PTTreeNode newnd = SelectionCommonA.GetSelectionNodeMF(farmguid, "LIST", listguid, wapguid, webguid);
                if (newnd == null)
                {
                    return;
                }

                // A relative image path on the list node is made absolute with the current
                // request's scheme and authority: "img/x.png" becomes
                // "<scheme>://<authority>/img/x.png".
                Uri restrictiurl = new Uri(newnd.image, UriKind.RelativeOrAbsolute);
                if (!restrictiurl.IsAbsoluteUri)
                {
                    newnd.image = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + '/' + newnd.image;
                }

                rptSrvc.selection = new List<galsaRio.Logic.PTTreeNode> { newnd };
                return;
            }

        }

        /// <summary>
        /// True only when async runs are enabled, the run is not from the scheduler and an async
        /// job is attached.
        /// </summary>
        public bool RunningAync()
        {
            return CPCommonA.canRunAsync() && !rptSrvc.isFromScheduler && (job4Async != null);
        }

        /// <summary>
        /// Reads the FORMTITLE text for the report in the current culture, with no farm guid; the
        /// headings must return at least one row, or the indexing throws.
        /// </summary>
        public string GetResourceTitle(string sReportName, string SessionId)
        {
            string sKey = "FORMTITLE";
            string sCulture = Thread.CurrentThread.CurrentCulture.Name;
            string sFarmGuid = "";
            DataSet ds;
            ds = rptSrvc.GetReportHeadings(sReportName, sKey, sCulture, sFarmGuid, SessionId);
            return ds.Tables[0].Rows[0][sKey].ToString();
        }

        /// <summary>
        /// Writes the declared parameters (SessionId excluded) as
        /// &lt;Parameters&gt;&lt;item&gt;&lt;key/&gt;&lt;value/&gt;&lt;/item&gt;...&lt;/Parameters&gt;
        /// with no XML declaration; XmlWriter escapes the values.
        /// </summary>
        public string turnReportHashtableIntoXML()
        {
            string paramName = "";
            string paramValue = "";

            StringBuilder strXML = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            XmlWriter xQ = XmlWriter.Create(strXML,settings);
            xQ.WriteStartElement("Parameters");

            // StartDate, EndDate and AsOfDate are converted with ConvertStringDateToYYYYMMDD,
            // except AsOfDate values starting with LAST or NOW, such as "LAST30", which are stored
            // as they are. A null value is written as "".
            foreach (KeyValuePair<string, Object> kvp in htParmValues)
            {
                paramName = kvp.Key.ToString();
                if (kvp.Value == null)
                {
                    paramValue = "";
                }
                else if ((paramName == "StartDate" ||
                    paramName == "EndDate" ||
                    (paramName == "AsOfDate" && !kvp.Value.ToString().StartsWith("LAST") && !kvp.Value.ToString().StartsWith("NOW"))))
                {
                    paramValue = ConvertStringDateToYYYYMMDD(kvp.Value.ToString());
                }
                else
                {
                    paramValue = kvp.Value.ToString();
                }
                //Session of user and job changes.
               if (CheckNonParametersFromHT(paramName) && paramName != "SessionId")
                {
                    xQ.WriteStartElement("item");
                    xQ.WriteElementString("key", paramName.ToString());
                    xQ.WriteElementString("value", paramValue.ToString());
                    xQ.WriteEndElement();
                }
            }
            xQ.WriteEndElement();
            // Closing the writer flushes it into the StringBuilder; without this the returned
            // string could be incomplete.
            xQ.Close();

            return strXML.ToString();
        }

        /// <summary>
        /// PopulateReportFromJob uses this to rebuild htParmValues from a job's parameter XML.
        /// </summary>
        public PropertyDict turnXMLParametersIntoHashtable(string xmlstring)
        {
            return (xcSchedule.turnXMLParametersIntoHashtable(xmlstring));
        }


        /// <summary>
        /// Splits a run-by-hierarchy job into per-scope work. It does nothing unless fromScope is
        /// set, and returns true only when the traversal ran.
        /// </summary>
        public bool CheckJobForMultiProcess(xcJobDataContract job)
        {
            bool answer = false;
            bool performOperation = true, startWithFarm = true;
            ActionDataHolder adh;
            Traverse traverse;

            if (!string.IsNullOrEmpty(fromScope))
            {
                // A single WEB node is traversed only when CheckForNoChildren says so; for any
                // other selection performOperation stays true.
                if (rptSrvc.selection.Count == 1)
                {
                    PTTreeNode ptNodeNew = rptSrvc.selection[0];
                    if (ptNodeNew.type == "WEB")
                    {
                        performOperation = CPReportsCommon.CheckForNoChildren(ptNodeNew);
                    }
                }
                if (performOperation)
                {
                    adh = new ActionDataHolder();
                    adh.selection = rptSrvc.selection;

                    //execute this only in site collection mode, eg, for each site collection call schJobs.OnJobStart with job having sJobScopeXml of that site collection
                    string guid = System.Guid.NewGuid().ToString();
                    using (traverse = ProtoActions.InitializeTraverse(adh, 
                        guid, startWithFarm))
                    {
                        traverse.ActionData.blnPropagate2Lists = false;
                        // The traversal runs the EXPLODEREPORTS operation from the common scope of
                        // the selection, carrying the job id and "y". toScope "SiteCollection"
                        // selects the WAP level, and "WebSite" or any other value selects SITE. It
                        // runs elevated, and the using block disposes the traverse afterwards.
                        string[] ss = new string[] { "FARM", "WAP", "SITE", "WEB" };
                        string[] aux = new string[] { job.nScheduledJobId.ToString(), "y" };
                        traverse.isAction = true;
                        string sOperation = "EXPLODEREPORTS";
                        SPLevel level = SPLevel.SITE;
                        if (toScope == "WebSite") { level = SPLevel.SITE; }
                        else if (toScope == "SiteCollection") { level = SPLevel.WAP; }
                        PTTreeNode nd = SelectionCommonA.getCommonScope(rptSrvc.selection);
                        xcSecurity.RunWithElevatedPrivileges(() => traverse.TraverseFarmbyTypeGuid(level, sOperation,
                            ss, aux, nd.guid.ToString(), nd.type, false));
                    }

                    answer = true;
                }
            }
            return answer;
        }

        /// <summary>
        /// Restores run state from a job: parameters from its XML, the given selection, report
        /// name, user id and farm-admin status, scheduler flag, user and TaskID. The job's output
        /// bytes and file name are cleared.
        /// </summary>
        public void PopulateReportFromJob(xcJobDataContract job, bool isScheduled, List<PTTreeNode> selection)
        {
            htParmValues = turnXMLParametersIntoHashtable(job.sParmXml);
            rptSrvc.selection = selection;
            reportName = job.sJobCode;
            nUserId = job.nUserId;
            job.bytes = null;
            job.sCompleteFileName = "";
            isFarmAdmin = DetailsA.isUserFarmAdministrator(job.sUser);
            rptSrvc.isFromScheduler = isScheduled;
            rptSrvc.sCurrentUser = job.sUser;
            rptSrvc.TaskID = job.TaskID;
        }

        /// <summary>
        /// Order matters here. PopulateReportFromJob sets htParmValues and the selection before
        /// PreProcessReport reads the report without config. ReconcileParmsAndHash(true) then uses
        /// the first selected node and resolves "=Today" defaults, and DrillAsNew is set to true
        /// last, whether or not the key existed.
        /// </summary>
        public void PopulateReportFromJobUI(xcJobDataContract job)
        {
            List<PTTreeNode> selection = SelectionCommonA.DeserializeSelection(job.sJobScopeXml);
            PopulateReportFromJob(job, false, selection);
            PreProcessReport(job.sJobCode, false);
            ReconcileParmsAndHash(true);
            if (htParmValues.ContainsKey("DrillAsNew"))
            {
                htParmValues["DrillAsNew"] = true;
            }
            else
            {
                htParmValues.Add("DrillAsNew", true);
            }
        }

        /// <summary>
        /// When CreateDeleteJob is "true", reads the cached user list under "ALLDELETED" plus
        /// RootType and RootGuid and returns it joined with ";". A non-empty list also creates
        /// pending DeleteUser action jobs; otherwise "" is returned and no job is made.
        /// </summary>
        public string CreateScheduledDeleteUserJob()
        {
            string deletelist = "";
            List<string> growinglist = null;
            xcJobDistributionData distributiondata = new xcJobDistributionData();
            xcJobDataContract newjob = new xcJobDataContract();
            if (htParmValues.ContainsKey("CreateDeleteJob"))
            {
                if (htParmValues["CreateDeleteJob"].ToString().ToLower() == "true")
                {
                    string rootguid = (string)htParmValues["RootGuid"];
                    growinglist = (List<string>)xcCache.getStoredCacheObject("ALLDELETED" + htParmValues["RootType"].ToString() + rootguid, false);
                    if (growinglist != null)
                    {
                        deletelist = String.Join(";", growinglist.ToArray());
                    }
                    else
                    {
                        deletelist = "";
                    }
                }
                if (!String.IsNullOrEmpty(deletelist))
                {
                    List<string> workinglist = new List<string>();
                    int counter = 0;
                    // Batch size comes from the OrphanDeleteBatchSize setting, with 100 used when
                    // it is zero or less. The do-while runs while counter * batch < count: 250
                    // users at 100 per batch make three jobs of 100, 100 and 50.
                    int batch = CoreCommon.xc2Int(LibCommon.getAppSettings(SNames.OrphanDeleteBatchSize));
                    batch = batch > 0 ? batch : 100;
                    do
                    {
                        workinglist = (from gl in growinglist select gl).Skip(counter * batch).Take(batch).ToList();
                        bool alerts = false;
                        bool msites = false;
                        // Alert and personal-site deletion follow the DeleteAlerts and
                        // DeleteMySites values, converted with Convert.ToBoolean; they stay false
                        // when the key is missing.
                        if (htParmValues.ContainsKey("DeleteAlerts"))
                        {
                            alerts = Convert.ToBoolean(htParmValues["DeleteAlerts"]);
                        }
                        if (htParmValues.ContainsKey("DeleteMySites"))
                        {
                            msites = Convert.ToBoolean(htParmValues["DeleteMySites"]);
                        }

                        string newScope = "";
                        UsrMgrData usrData = new UsrMgrData();
                        usrData.userProfilePropertyName = "";
                        usrData.userProfilePropertyValue = "";
                        usrData.sWarnings = "";
                        usrData.blnPropagate2Lists = true;
                        usrData.blnPropagate2Items = true;
                        usrData.sScheduledCurrentUser = "";
                        usrData.isSrcPickerUsedProfileSelection = false;
                        usrData.usersfrom = workinglist;
                        usrData.usersto = null;
                        usrData.blnDeleteProfile = true;
                        usrData.blnReplicate = false;
                        usrData.blnFullScope = true;
                        usrData.webguids = null;
                        usrData.groups = null;
                        usrData.blnRun = true;
                        usrData.sPermission = "";
                        usrData.role  = CPRoleType.None;

                        usrData.blnDeleteAlerts = alerts;
                        usrData.blnDelMySites = msites;
                        usrData.bSingleWildcard = false;
                        usrData.bBackupFirst = false;
                        usrData.bRemoveDirectPerms = false;
                        usrData.bLeaveGroupPerms = false;
                        usrData.groupsUserWasAddedTo = null;
                        usrData.bDeleteBeforeDup = false;
                        usrData.bDontWriteLog = false;
                        usrData.TaskName = "DeleteUser";
                        string newparms = CoreCommon.SerializeObjectToXML(usrData, typeof(UsrMgrData));
                        if (htParmValues.ContainsKey("CreateDeleteJob") && htParmValues["CreateDeleteJob"].ToString().ToLower() == "true")
                        {
                            //only home farm nodes
                            List<PTTreeNode> nodels = new List<PTTreeNode>();
                            // Only home-farm nodes go into the job scope; with none, the scope is
                            // "".
                            foreach (PTTreeNode nd in rptSrvc.selection)
                            {
                                if (SPAccessC.IsHomeFarm(nd.FARMGUID))
                                {
                                    nodels.Add(nd);
                                }
                            }
                            newScope = nodels.Count > 0 ? xcSchedule.SerializeSelection(nodels) : "";
                        }
                        else
                        {
                            newScope = xcSchedule.SerializeSelection(rptSrvc.selection);
                        }

                        newjob.sJobScopeXml = newScope;
                        newjob.sParmXml = newparms;
                        newjob.sJobType = "Action";
                        newjob.sJobCode = usrData.TaskName;
                        newjob.sScheduleStatus = "Pending";
                        string username = SPAccessC.GetUserName();

                        // Without a current user name, the job is stored with user id 0.
                        if (string.IsNullOrEmpty(username))
                        {
                            newjob.nUserId = 0;
                        }
                        else
                        {
                            newjob.nUserId = quaveRex.Logic.CommonProcessing.CommonC.GetUserId(username);
                        }
                        // Batches are spread ten minutes apart: batch 0 runs from now+30 to now+90
                        // minutes, batch 1 from now+40 to now+100, and so on. The names get " -
                        // 1", " - 2" for later batches.
                        newjob.dtSchedStart = DateTime.Now.AddMinutes(counter * 10 + 30);
                        newjob.dtNextRun = newjob.dtSchedStart;
                        newjob.dtSchedEnd = DateTime.Now.AddMinutes(counter * 10 + 90);
                        newjob.sIntervalType = "HOURLY";
                        newjob.nInterval = 0;
                        newjob.sJobName = "Auto-delete users" + (counter == 0 ? "" : " - " + counter);
                        newjob.sScheduleJobText = "Auto-delete users from Orphan report";
                        newjob.Active = true;
                        newjob.bIncludeStamp = false;
                        newjob.Recurring = false;
                        newjob.distToAdmins = false;
                        newjob.distToSiteAdmins = false;
                        newjob.runByHierarchy = false;
                        newjob.bUseListVersioning = false;
                        newjob.parentJobId = 0;
                        newjob.sReportFormat = "";
                        newjob.sOutputFileName = "";
                        distributiondata.sDistType = "Both";
                        distributiondata.nSequence = 1;
                        distributiondata.sEmailSubjectLine = "Problem with Scheduled Delete Users";
                        Dictionary<string, object> htParms = new Dictionary<string, object>();

                        htParms.Add("@Parms", newjob.sParmXml);
                        htParms.Add("@JobScope", newjob.sJobScopeXml);
                        htParms.Add("@JobType", newjob.sJobType);
                        htParms.Add("@JobCode", newjob.sJobCode);
                        htParms.Add("@ReportFormat", newjob.sReportFormat);
                        htParms.Add("@JobName", newjob.sJobName);
                        htParms.Add("@Recurring", 0);
                        htParms.Add("@Active", 1);
                        htParms.Add("@TypeInterval", newjob.sIntervalType);
                        htParms.Add("@OutputFileName", newjob.sOutputFileName);
                        htParms.Add("@Interval", newjob.nInterval);
                        htParms.Add("@StartScheduleDt", newjob.dtSchedStart);
                        htParms.Add("@EndScheduleDt", newjob.dtSchedEnd);
                        htParms.Add("@NextRunDt", newjob.dtNextRun);
                        htParms.Add("@ScheduleJobText", newjob.sScheduleJobText);
                        htParms.Add("@ScheduleStatus", newjob.sScheduleStatus);
                        htParms.Add("@DistToAdmins", 0);
                        htParms.Add("@DistToSiteCollAdmins", 0);
                        htParms.Add("@RunByHierarchy", 0);
                        htParms.Add("@ParentJobId", 0);
                        htParms.Add("@UserId", newjob.nUserId);
                        htParms.Add("@IncludeDateTimeStamp", 0);
                        htParms.Add("@UseListVersioning", 0);

                        // The same job and distribution objects are reused on every pass; each
                        // insert stores a new schedule row and overwrites nScheduledJobId before
                        // its distribution is recorded.
                        newjob.nScheduledJobId = quaveRex.Logic.CommonProcessing.CommonC.InsertScheduleRow(htParms);
                        quaveRex.Logic.CommonProcessing.CommonC.insertJobDistribution(newjob.nScheduledJobId, distributiondata);
                        counter++;
                    }
                    while (counter * batch < growinglist.Count);
                }
            }
            return deletelist;
        }
    }
}
