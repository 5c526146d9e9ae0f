using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.Core.OuterModel.Operations;
using cpPresenter.IView;
using galsaRio.Logic;
using Belvovan.CommonCore;

namespace cpPresenter.Presenter
{
    /// <summary>
    /// Controller for the create managed metadata action.
    /// </summary>
    public class xcCreateManagedMetadataController : xcBaseController
    {
        #region Private Members
        /// <summary>
        /// The view
        /// </summary>
        private ICreateManagedMetadataView view;
        /// <summary>
        /// The model
        /// </summary>
        private CreateManagedMetadataModel model;
        /// <summary>
        /// dictionary of dictionaries of dictionaries of objects that contains the data chosen for the field type UI;
        /// kept in the page's Properties so it lasts across postbacks of this page only
        /// </summary>
        private Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>> contentTypeDict
        {
            get { return (Dictionary<string, Dictionary<string, Dictionary<string, ManagedMetadataColumnValues>>>)Properties["CreateManagedMetadata.contentTypeDict"]; }
            set { if (value == null) Properties.Remove("CreateManagedMetadata.contentTypeDict"); else Properties["CreateManagedMetadata.contentTypeDict"] = value; }
        }
        /// <summary>
        /// dictionary of objects that contains the data chosen for the field type METADATA or TEXT
        /// </summary>
        private Dictionary<string, ManagedMetadataColumnValues> singleListDict
        {
            get { return (Dictionary<string, ManagedMetadataColumnValues>)Properties["CreateManagedMetadata.singleListDict"]; }
            set { if (value == null) Properties.Remove("CreateManagedMetadata.singleListDict"); else Properties["CreateManagedMetadata.singleListDict"] = value; }
        }
        /// <summary>
        /// dictionary of objects that contains the data chosen for the field type METADATA
        /// </summary>
        private Dictionary<string, ManagedMetadataColumnValues> MMDsingleListDict
        {
            get { return (Dictionary<string, ManagedMetadataColumnValues>)Properties["CreateManagedMetadata.MMDsingleListDict"]; }
            set { if (value == null) Properties.Remove("CreateManagedMetadata.MMDsingleListDict"); else Properties["CreateManagedMetadata.MMDsingleListDict"] = value; }
        }
        /// <summary>
        /// A boolean value to check if only one list has been selected or not
        /// </summary>
        private bool singleList = false;
        #endregion
        #region Properties
        /// <summary>
        /// The task name is stored in Properties on first read, so later reads return the stored
        /// value rather than this default.
        /// </summary>
        public string TaskName
        {
            get
            {
                if (Properties["TaskName"] == null)
                    Properties["TaskName"] = "CreateManagedMetadata";
                return (string)Properties["TaskName"];
            }
        }
        #endregion //Properties
        /// <summary>
        /// Initializes a new instance of the <see cref="xcCreateManagedMetadataController"/> class.
        /// </summary>
        /// <param name="iview">The iview.</param>
        /// <param name="MasterCtrlr">The master ctrlr.</param>
        public xcCreateManagedMetadataController(ICreateManagedMetadataView iview, xcAdminActionsCtrlr MasterCtrlr)
            : base(iview, MasterCtrlr)
        {
            view = iview;
            model = new CreateManagedMetadataModel();
        }

        /// <summary>
        /// The column dictionaries are kept in the page's Properties, so they last across postbacks;
        /// clearing them on first load stops columns picked for an earlier selection from showing
        /// up on a fresh load.
        /// </summary>
        public void InitView(bool isPostback) 
        {
            if (!isPostback)
            {
                view.InitControls();
                contentTypeDict = null;
                singleListDict = null;
                MMDsingleListDict = null;
            }
        }

        /// <summary>
        /// Sets Data Parameters on UI screen to model
        /// </summary>
        /// <param name="data"></param>
        public void SetData(CreateManagedMetadataData data)
        {
            model.Data.overwriteTerms = data.overwriteTerms;
            model.Data.appendTerms = data.appendTerms;
            model.Data.bUseDefaultValue = data.bUseDefaultValue;
            model.Data.bUseBlank = data.bUseBlank;
            model.Data.bSkipIt = data.bSkipIt;
            model.Data.bDryRun = data.bDryRun;
            model.Data.ContentTypeName = data.ContentTypeName;
            // On the "All" content type the column lists show titles with a trailing parenthesised
            // suffix; GetFieldTitle maps such an entry back to the plain title when the selected
            // list knows it by that name.
            model.Data.SelectedSrcColumn = GetFieldTitle("TEXT",data.SelectedSrcColumn);
            model.Data.TextFieldGuid = data.TextFieldGuid;
            model.Data.RenamedColumnName = data.RenamedColumnName;
            model.Data.TermPickerText = data.TermPickerText;
            model.Data.MMDColumnName = GetFieldTitle("METADATA", data.MMDColumnName);
            model.Data.MMDFieldGuid = data.MMDFieldGuid;
            model.Data.defaultTerm = data.defaultTerm;
            model.Data.Description = data.Description;
            model.Data.bRequireInfo = data.bRequireInfo;
            model.Data.bEnforceUnique = data.bEnforceUnique;
            model.Data.bAddtoAllContentTypes = data.bAddtoAllContentTypes;
            model.Data.bAddtoDefaultView = data.bAddtoDefaultView;
            model.Data.bAllowMultiple = data.bAllowMultiple;
            model.Data.bAllowFillIn = data.bAllowFillIn;
            model.Data.termsetName = data.termsetName;
            model.Data.termsetType = data.termsetType;
            model.Data.termset_TermsetID = data.termset_TermsetID;
            model.Data.termset_TermstoreID = data.termset_TermstoreID;
            model.Data.termset_TermID = data.termset_TermID;
            model.Data.termId = data.termId;
            model.Data.termName= data.termName;
            model.Data.termType = data.termType;
            model.Data.term_TermstoreID = data.term_TermstoreID;
            model.Data.term_TermsetID = data.term_TermsetID;
        }
        /// <summary>
        /// Reset Data Parameter in Model
        /// </summary>
        public void ResetData()
        {
            // After this, SetData, IsValid and SerializeData dereference model.Data, so a new Data
            // object has to be set first, for example through DeserializeData.
            model.Data = null;
        }
        /// <summary>
        /// Calls model's execution
        /// </summary>
        public void PerformAction()
        {
            try
            {
                // The job runs against the narrowest node that covers the whole selection; its
                // farm GUID and type are passed to the model.
                PTTreeNode ndCommon = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.getCommonScope(MasterCtrlr.Selection);
                ActionDataHolder output = model.ExecuteActionSync(MasterCtrlr.TaskID, ndCommon.FARMGUID.ToString(), ndCommon.type, false);
                view.SetStatus(GetActionStatus(output) + " " + xcAdminResources.REPORTGEN);
            }
            catch (Exception ex)
            {
                view.SetStatus(CoreCommon.GetExceptionString(ex));
            }
        }

        /// <summary>
        /// Gets the action status.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static string GetActionStatus(ActionDataHolder data)
        {
            // The status line begins with the current local time and gets a warning notice only
            // when the output carries warning text.
            string sStatus = DateTime.Now + ": " + xcAdminResources.FullDisoveryDone;
            if (!string.IsNullOrEmpty(data.sWarnings))
                sStatus += "</br>" + xcAdminResources.CHECKWARN;
            return sStatus;
        }
        /// <summary>
        /// Deserializes the data.
        /// </summary>
        /// <param name="xml">The XML.</param>
        public void DeserializeData(string xml)
        {
            this.model.Data = CoreCommon.DeserializeXMLToObject<CreateManagedMetadataData>(xml);
            view.SetControls(this.model.Data);
        }

        /// <summary>
        /// Serializes the data.
        /// </summary>
        /// <returns></returns>
        public string SerializeData()
        {
            return CoreCommon.SerializeObjectToXML(this.model.Data, typeof(CreateManagedMetadataData));
        }

        /// <summary>
        /// Valid model
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // Errors are appended to model.Errors and never cleared here, so calling this twice
            // doubles the messages, and an error from an earlier call still makes the model
            // invalid.
            List<string> errors = model.Data.Validate();
            if (errors != null && errors.Count>0)
            { model.Errors.AddRange(errors); }
            return model.Errors.Count <= 0;
        }

        /// <summary>
        /// Gets the errors.
        /// </summary>
        /// <returns></returns>
        public List<string> GetErrors()
        {
            return model.Errors;
        }

        /// <summary>
        /// isSingleList method
        /// checks if single list is selected to import the data from single list view
        /// </summary>
        /// <param name="selectionList"></param>
        /// <returns></returns>
        private PTTreeNode isSingleList(List<PTTreeNode> selectionList)
        {
            // The selection counts as a single list only when it holds one LIST or LIB node plus,
            // optionally, LISTITEM nodes whose guid matches that list. Any other node, or a second
            // list, gives null.
            int i = 0;
            PTTreeNode listNode = null;
            // The loop stops at the first list or library node, so the one chosen is the first in
            // selection order.
            for (; i < selectionList.Count && listNode == null; i++)
            {
                if (selectionList[i].type == "LIST" || selectionList[i].type == "LIB")
                    listNode = selectionList[i];
            }
            if (listNode == null)
                return null;
            foreach (PTTreeNode otherNode in selectionList)
            {
                if (otherNode != listNode)
                {
                    if ((otherNode.type != "LISTITEM") || (otherNode.guid != listNode.guid))
                        return null;
                }
            }
            return listNode;
        }

        /// <summary>
        /// fill Columns if type is List.Calls method fillColumnDropDown.
        /// </summary>
        /// <param name="type"></param>
        private bool fillColumnsIfList(string type)
        {
            PTTreeNode listNode = isSingleList(view.SelectionList);
            if (listNode != null)
            {
                singleList = true;
                // A column type that is not a TypeField name leaves fieldType at TypeField.ALL;
                // Enum.Parse is case sensitive, so the upper-cased text must match the member name
                // exactly.
                type = type.ToUpper();                
                TypeField fieldType = TypeField.ALL;
                try
                {
                    fieldType = (TypeField)Enum.Parse(typeof(TypeField), type);
                }
                catch (Exception) { }                
                // Metadata columns are always requested alongside the chosen type and then split,
                // so the source list and the target metadata list both come from one lookup.
                List<TypeField> field = new List<TypeField> { TypeField.METADATA, fieldType };
                Dictionary<String, ManagedMetadataColumnValues> dict = Belvovan.AdminBridge.Logic.Operations.CPSetMetadata.GetListColumns(listNode, field, false);
                singleListDict = dict.Where(itemPair => itemPair.Value.TypeField != TypeField.METADATA).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                MMDsingleListDict = dict.Where(itemPair => itemPair.Value.TypeField == TypeField.METADATA).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                view.SetColumns(singleListDict.Keys.ToList(), MMDsingleListDict.Keys.ToList());
                return true;
            }
            // When the selection is not a single list, the stored single-list dictionaries keep
            // their earlier contents; only this flag is reset.
            singleList = false;
            return false;
        }

        /// <summary>
        /// Checks the selected column value and returns the column whose title name needs to be fetched.
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string GetFieldTitle(string fieldType, string columnName)
        {
            string selectedContentType = view.GetContentType();
            string actualTitle = string.Empty;
            // Titles are rewritten only when no content type or "All" is selected; a column picked
            // under a specific content type is returned unchanged.
            if (!string.IsNullOrEmpty(selectedContentType) && !selectedContentType.Equals(xcAdminResources.ALL))
                return columnName;

            // For a column shown as "Title (x)", the last "(" is at index 6, so the text before
            // the space, "Title", is the candidate. A "(" at index 0 or 1 leaves too short a title
            // and the name is kept.
            int index = columnName.LastIndexOf("(");
            if (index <= 1)
                return columnName;

            // This assumes one character, normally a space, comes before the parenthesis and drops
            // it.
            actualTitle = columnName.Substring(0, index - 1);
            try
            {
                PTTreeNode listNode = isSingleList(view.SelectionList);
                if (listNode != null)
                {
                    Dictionary<string, ManagedMetadataColumnValues> dictionary = new Dictionary<string, ManagedMetadataColumnValues>();
                    dictionary = Belvovan.AdminBridge.Logic.Operations.CPSetMetadata.getListColumns(listNode, fieldType, true);
                    if (dictionary.ContainsKey(columnName))
                        return columnName;
                    else if (dictionary.ContainsKey(actualTitle))
                        return actualTitle;
                }
            }
            catch { }
            return columnName;
        }
 
        /// <summary>
        /// fillColumnDropDown method fills the listbox if single list has been selected otherwise content type is first selected from combobox and then the list box is filled according to the selected content type based on the field type UI icon and METADATA icon selected.
        /// </summary>
        public void fillColumnDropDown()
        {
            view.ClearColumns();
            string contentType = view.GetContentType();
            string fieldType;
            // A null contentTypeDict means getTypes has not run since the last reset, so the
            // single-list path is used. It clears the columns when the selection is not a single
            // list.
            if (contentTypeDict == null)//if null then single list selected.
            {
                fieldType = view.GetColumnType();
                fillColumnsIfList(fieldType);
                return;
            }

            //if all then list of all columns which are the intersection of source columns have to be populated.
            if (contentType == xcAdminResources.ALL || contentType == "")
            {
                fillColumnsIfList(view.GetColumnType());
                return;
            }

            string textToUse = "";
            string selected = view.GetColumnType();
            if (selected == "METADATA")
                textToUse = "METADATA";
            else if (selected == "TEXT")
                textToUse = "Text";     //because single line of text is different from text.
            else
                textToUse = "Number";  // same thing as above

            if (string.IsNullOrEmpty(contentType))
                return;

            Dictionary<string, ManagedMetadataColumnValues> dict;
            try {
                // A content type or field type missing from the dictionary gives an empty column
                // list instead of an error.
                dict = contentTypeDict[contentType][textToUse];
            }
            catch (KeyNotFoundException) {
                dict = new Dictionary<string, ManagedMetadataColumnValues>();
            }


            Dictionary<string, ManagedMetadataColumnValues> MMDdict;
            try {
                MMDdict = contentTypeDict[contentType]["METADATA"];
            }
            catch (KeyNotFoundException) {
                MMDdict = new Dictionary<string, ManagedMetadataColumnValues>();
            }
            view.SetColumns(dict.Keys.ToList(), MMDdict.Keys.ToList());
        }

        /// <summary>
        /// Enables all MMD Reuse controls
        /// </summary>
        public void EnableControls()
        {
            view.EnableMMD();
        }

        /// <summary>
        /// allowMultipleValues method checks if the Allow Multiple Values checkbox should be allowed or not based on the multiValue attribute.
        /// </summary>
        public void allowMultipleValues()
        {
            view.SetAllowMultipleCheckbox();
        }
        
        /// <summary>
        /// EnforceUnique method checks if the Enforce Unique Values checkbox should be allowed or not based on the multiValue attribute.
        /// </summary>
        public void EnforceUnique()
        {
            view.SetEnforceUniqueCheckbox();
        }


        /// <summary>
        /// setAppend method enables/disables the Append text if Managed Metadata Term with Text or vice-versa.
        /// </summary>
        public void setAppend()
        {
            view.EnableAppendCheckbox();
        }
        /// <summary>
        /// getTypes method fills the Content Types from the selection before calling fillColumnDropDown.
        /// If single list has been selected then content type data is fetched from the selected list else corresponding content type data is fetched for selected content type.
        /// </summary>
        public void getTypes(string filterText)
        {
            List<string> allTypes = new List<string>();
            // A single list loads content types from that list, and only then is "All" offered.
            // Otherwise types come from the whole selection.
            PTTreeNode listNode = isSingleList(view.SelectionList);
            if (listNode != null)
            {                
                contentTypeDict = Belvovan.AdminBridge.Logic.Operations.CPSetMetadata.getListTypes(listNode, filterText);
            }
            else
            { 
                contentTypeDict = Belvovan.AdminBridge.Logic.Operations.CPSetMetadata.GetTypes(view.SelectionList, filterText);
            }
            allTypes = contentTypeDict.Keys.ToList();
            if (listNode != null)
                allTypes.Add(xcAdminResources.ALL);
            view.SetTypes(allTypes);
            // The column lists are refilled right away so they match the newly loaded types.
            fillColumnDropDown();
        }

        /// <summary>
        /// GetfieldID Calls GetMMDColumnValues function and returns the field Id based on the content type, type and column name selected.
        /// </summary>
        /// <param name="contentType"></param>
        /// <param name="type"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public Guid GetfieldID(string contentType, string type, string columnName)
        {
            ManagedMetadataColumnValues outputCol = GetMMDColumnValues(contentType, type, columnName);
            if (outputCol == null)
                return Guid.Empty;
            return outputCol.FieldId;
        }

        /// <summary>
        /// DoesSelectedFieldAllowMultiValues Calls GetMMDColumnValues function and returns the AllowMulti boolean value based on the content type, type and column name selected.
        /// </summary>
        /// <param name="contentType"></param>
        /// <param name="type"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public bool DoesSelectedFieldAllowMultiValues(string contentType, string type, string columnName)
        {
            ManagedMetadataColumnValues outputCol = GetMMDColumnValues(contentType, type, columnName);
            if (outputCol == null)
                return false;
            return outputCol.AllowMulti;
        }
        
        /// <summary>
        /// GetMMDColumnValues method returns the dictionaries that check for single list or multiple lists based on the field type UI icon and METADATA icon selected and column name chosen and returns the data associated with that column based on the column type, column name and content type selected.
        /// </summary>
        /// <param name="contentType"></param>
        /// <param name="type"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public ManagedMetadataColumnValues GetMMDColumnValues(string contentType, string type, string columnName)
        {
            // Null means "no such column"; callers turn it into Guid.Empty or false.
            if (string.IsNullOrEmpty(columnName))
                return null;

            // On a single list, type must be exactly "Text" or "METADATA"; any other value returns
            // null. The lookup uses the dictionaries filled by fillColumnsIfList.
            if (isSingleList(view.SelectionList) != null)	//if its a single list
            {
                if (type == "Text")
                {
                    if (singleListDict.ContainsKey(columnName))
                        return singleListDict[columnName];
                    else
                        return null;
                }
                else if (type == "METADATA")
                {
                    if (MMDsingleListDict.ContainsKey(columnName))
                        return MMDsingleListDict[columnName];
                    else
                        return null;
                }
            }
            else //else for multiple lists and for content type "All"
            {
                if (type == "Text")
                {
                    if (!string.IsNullOrEmpty(contentType))
                        try {
                            // Any failed lookup, including a null contentTypeDict or a missing
                            // key, is caught and gives null.
                            return contentTypeDict[contentType][type][columnName];
                        }
                        catch
                        {
                            return null;
                        }
                    else
                        return null;                  
                }
                else if (type == "METADATA")
                {
                    if (!string.IsNullOrEmpty(contentType))
                      
                        try
                        {
                            return contentTypeDict[contentType][type][columnName];
                        }
                        catch
                        {
                            return null;
                        }
                    else
                        return null;
                }
            }
            return null;
        }
        
        /// <summary>
        /// resetTypes resets the dictionary by clearing , so that if selection of the list box changes, also the dictionary gets cleared and also disables the content type if nothing has been selected in the list box.
        /// </summary>
        public void resetTypes() {
            // Clearing the dictionary makes fillColumnDropDown take the single-list path until
            // getTypes runs again.
            contentTypeDict = null;
            view.ClearTypes();
            view.TypeAllowTyping(true);
            fillColumnDropDown();
        }
    }
}
