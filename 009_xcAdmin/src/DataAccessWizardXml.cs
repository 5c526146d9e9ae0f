using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using xcAdmin.Logic;
using System.Xml.Linq;


namespace xcAdmin
{
    /// <summary>
    /// Static helpers that read and rewrite whole XML files; every call loads the file, changes it
    /// in memory and saves it back, so two calls at once can overwrite each other's changes.
    /// </summary>
    public class DataAccessWizardXml
    {
        #region xcQuestions

        /// <summary>
        /// Returns a List<xcQuestion> collection from the xcQuestions xml file.
        /// </summary>
        /// <param name="XmlPath">Full physical path to the XML file</param>
        public static List<xcQuestion> GetxcQuestions(string XmlPath)
        {
            //Create a new DOM object
            XmlDocument xmlDoc = new XmlDocument();
            //Load in the xml file
            xmlDoc.Load(XmlPath);

            //Create the list to be returned
            List<xcQuestion> items = new List<xcQuestion>();

            //Loop through the xml nodes and create a new xcQuestion, add the values to the 
            //appropriate properties, and add the xcQuestion to the list
            foreach (XmlNode node in xmlDoc.SelectSingleNode("//xcQuestions").SelectNodes("xcQuestion"))
            {
                // Each child element is read with SelectSingleNode, so a question node missing any
                // of these five elements throws a NullReferenceException and stops the whole read.
                xcQuestion thexcQuestion = new xcQuestion();
                // The ID is taken from the file as stored; any ID set on the object before reading
                // is ignored.
                thexcQuestion.xcQuestionID = node.SelectSingleNode("xcQuestionID").InnerText;
                thexcQuestion.QuestionText = node.SelectSingleNode("QuestionText").InnerText;
                thexcQuestion.DataType = node.SelectSingleNode("DataType").InnerText;
                thexcQuestion.ControlSrc = node.SelectSingleNode("ControlSrc").InnerText;
                thexcQuestion.ResourceCode = node.SelectSingleNode("ResourceCode").InnerText;

                // Items keep the order of the nodes in the file.
                items.Add(thexcQuestion);
            }

            // ListItems is never filled here, so it stays null on every returned question.
            return items;
        }




        /// <summary>
        /// Appends a new question; the ID on the passed object is ignored and a new one is
        /// generated, so the caller can only learn the stored ID by reading the file again.
        /// </summary>
        public static void AddxcQuestions(string XmlPath, xcQuestion question)
        {
            //Create a new DOM object
            XmlDocument xmlDoc = new XmlDocument();
            //Load in the xml file
            xmlDoc.Load(XmlPath);

            //Create an xml element and add the child nodes, then append it to the bottom
            //of the xml file
            XmlNode newElem = xmlDoc.CreateElement("xcQuestion");
            // The element order here matches the order read by GetxcQuestions, which reads by
            // name, so order is for readability of the file only.
            XmlNode newElemID = xmlDoc.CreateElement("xcQuestionID");
            XmlNode newElemQuestionText = xmlDoc.CreateElement("QuestionText");
            XmlNode newElemDataType = xmlDoc.CreateElement("DataType");
            XmlNode newElemControlSrc = xmlDoc.CreateElement("ControlSrc");
            XmlNode newElemResourceCode = xmlDoc.CreateElement("ResourceCode");

            //Use a Guid to create a unique ID
            newElemID.InnerText = Guid.NewGuid().ToString();
            // A null property gives an empty element, which reads back as an empty string rather
            // than null.
            newElemQuestionText.InnerText = question.QuestionText;
            newElemDataType.InnerText = question.DataType;
            newElemControlSrc.InnerText = question.ControlSrc;
            // ListItems is not written, so it is not persisted by this method.
            newElemResourceCode.InnerText = question.ResourceCode;
            


            newElem.AppendChild(newElemID);
            newElem.AppendChild(newElemQuestionText);
            newElem.AppendChild(newElemDataType);
            newElem.AppendChild(newElemControlSrc);
            newElem.AppendChild(newElemResourceCode);
            

            // Throws if the file has no xcQuestions element; nothing is saved in that case.
            xmlDoc.SelectSingleNode("//xcQuestions").AppendChild(newElem);
            xmlDoc.Save(XmlPath);
        }




        /// <summary>
        /// Single() throws when no question has this ID and also when the ID occurs more than once.
        /// </summary>
        public static void UpdatexcQuestion(string XmlPath, xcQuestion question)
        {
            //Load the file using XML to LINQ so we can easily update the node
            XDocument myXDoc = XDocument.Load(XmlPath);
            //Query for the node to update
            XElement thisNode = (from q in myXDoc.Descendants("xcQuestion")
                                 where q.Element("xcQuestionID").Value.Equals(question.xcQuestionID)
                                select q).Single();
            // The ID element itself is never changed; only these four values are rewritten.
            thisNode.Element("QuestionText").Value = question.QuestionText;
            thisNode.Element("DataType").Value = question.DataType;
            thisNode.Element("ControlSrc").Value = question.ControlSrc;
            // Assigning null to XElement.Value throws, so every property must be non-null here.
            thisNode.Element("ResourceCode").Value = question.ResourceCode;
            
            //Save the XML file            
            myXDoc.Save(XmlPath);
        }




        /// <summary>
        /// Removes only the first question whose ID matches; an unknown ID leaves the file
        /// unchanged but it is still saved.
        /// </summary>
        public static void DeletexcQuestion(string XmlPath, string theGuid)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlPath);

            XmlNode parent = xmlDoc.SelectSingleNode("//xcQuestions");

            XmlNodeList itemsToDelete = parent.SelectNodes("xcQuestion");
            //Loop through to retrieve the selected item to delete
            //then call the Remove method
            for (int i = 0; i < itemsToDelete.Count; i++)
            {
                // The comparison is ordinal and case-sensitive, so the GUID must be given exactly
                // as stored.
                if (itemsToDelete[i].SelectSingleNode("xcQuestionID").InnerText == theGuid)
                {
                    parent.RemoveChild(itemsToDelete[i]);
                    // Breaking right after RemoveChild avoids walking the list further after the
                    // document has changed.
                    break;
                }
            }
            xmlDoc.Save(XmlPath);
        }

        #endregion




        #region xcGovernanceTypes
        /// <summary>
        /// Returns a List<xcGovernanceType> collection from the xcGovernanceTypes xml file.
        /// </summary>
        /// <param name="XmlPath">Full physical path to the XML file</param>
        public static List<xcGovernanceType> GetxcGovernanceTypes(string XmlPath)
        {
            //Create a new DOM object
            XmlDocument xmlDoc = new XmlDocument();
            //Load in the xml file
            xmlDoc.Load(XmlPath);

            //Create the list to be returned
            List<xcGovernanceType> items = new List<xcGovernanceType>();

            //Loop through the xml nodes and create a new xcGovernanceType, add the values to the 
            //appropriate properties, and add the xcGovernanceType to the list
            foreach (XmlNode node in xmlDoc.SelectSingleNode("//xcGovernanceTypes").SelectNodes("xcGovernanceType"))
            {
                // As with questions, any missing child element throws while reading.
                xcGovernanceType thexcGovernanceType = new xcGovernanceType();
                thexcGovernanceType.xcGovernanceTypeID = node.SelectSingleNode("xcGovernanceTypeID").InnerText;
                thexcGovernanceType.Name = node.SelectSingleNode("Name").InnerText;
                thexcGovernanceType.Description = node.SelectSingleNode("Description").InnerText;
                // MinRank and MaxRank are kept as text; no numeric check or ordering between them
                // happens here.
                thexcGovernanceType.MinRank = node.SelectSingleNode("MinRank").InnerText;
                thexcGovernanceType.MaxRank = node.SelectSingleNode("MaxRank").InnerText;
                thexcGovernanceType.DataContract = node.SelectSingleNode("DataContract").InnerText;
                thexcGovernanceType.JobType = node.SelectSingleNode("JobType").InnerText;

                // Items keep the order of the nodes in the file.
                items.Add(thexcGovernanceType);
            }

            return items;
        }




        /// <summary>
        /// Appends a new governance type with a newly generated ID; the ID on the passed object is
        /// ignored.
        /// </summary>
        public static void AddxcGovernanceType(string XmlPath, xcGovernanceType GovType)
        {
            //Create a new DOM object
            XmlDocument xmlDoc = new XmlDocument();
            //Load in the xml file
            xmlDoc.Load(XmlPath);

            //Create an xml element and add the child nodes, then append it to the bottom
            //of the xml file
            XmlNode newElem = xmlDoc.CreateElement("xcGovernanceType");
            XmlNode newElemID = xmlDoc.CreateElement("xcGovernanceTypeID");
            XmlNode newElemName = xmlDoc.CreateElement("Name");
            XmlNode newElemDescription = xmlDoc.CreateElement("Description");
            XmlNode newElemMinRank = xmlDoc.CreateElement("MinRank");
            XmlNode newElemMaxRank = xmlDoc.CreateElement("MaxRank");
            XmlNode newElemDataContract = xmlDoc.CreateElement("DataContract");
            XmlNode newElemJobType = xmlDoc.CreateElement("JobType");

            //Use a Guid to create a unique ID
            newElemID.InnerText = Guid.NewGuid().ToString();
            newElemName.InnerText = GovType.Name;
            newElemDescription.InnerText = GovType.Description;
            newElemMinRank.InnerText = GovType.MinRank;
            newElemMaxRank.InnerText = GovType.MaxRank;
            newElemDataContract.InnerText = GovType.DataContract;
            newElemJobType.InnerText = GovType.JobType;


            newElem.AppendChild(newElemID);
            newElem.AppendChild(newElemName);
            newElem.AppendChild(newElemDescription);
            newElem.AppendChild(newElemMinRank);
            newElem.AppendChild(newElemMaxRank);
            newElem.AppendChild(newElemDataContract);
            newElem.AppendChild(newElemJobType);

            // Throws if the file has no xcGovernanceTypes element; nothing is saved in that case.
            xmlDoc.SelectSingleNode("//xcGovernanceTypes").AppendChild(newElem);
            xmlDoc.Save(XmlPath);
        }




        /// <summary>
        /// Removes only the first governance type whose ID matches; the file is saved even when
        /// nothing was removed.
        /// </summary>
        public static void DeletexcGovernanceType(string XmlPath, string theGuid)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlPath);

            XmlNode parent = xmlDoc.SelectSingleNode("//xcGovernanceTypes");

            XmlNodeList itemsToDelete = parent.SelectNodes("xcGovernanceType");
            //Loop through to retrieve the selected item to delete
            //then call the Remove method
            for (int i = 0; i < itemsToDelete.Count; i++)
            {
                // Exact, case-sensitive string comparison against the stored ID.
                if (itemsToDelete[i].SelectSingleNode("xcGovernanceTypeID").InnerText == theGuid)
                {
                    parent.RemoveChild(itemsToDelete[i]);
                    // Stops after the first removal.
                    break;
                }
            }
            xmlDoc.Save(XmlPath);
        }
        #endregion




        #region xcDynamicQuestions
        /// <summary>
        /// Returns a List<xcDynamicQuestion> collection from the xcDynamicQuestions xml file.
        /// </summary>
        /// <param name="XmlPath">Full physical path to the XML file</param>
        public static List<xcDynamicQuestion> GetxcDynamicQuestions(string XmlPath)
        {
            //Create a new DOM object
            XmlDocument xmlDoc = new XmlDocument();
            //Load in the xml file
            xmlDoc.Load(XmlPath);

            //Create the list to be returned
            List<xcDynamicQuestion> items = new List<xcDynamicQuestion>();

            //Loop through the xml nodes and create a new xcDynamicQuestion, add the values to the 
            //appropriate properties, and add the xcDynamicQuestion to the list
            foreach (XmlNode node in xmlDoc.SelectSingleNode("//xcDynamicQuestions").SelectNodes("xcDynamicQuestion"))
            {
                // Each entry links one question to one governance type through the two stored IDs.
                xcDynamicQuestion thexcDynamicQuestion = new xcDynamicQuestion();
                thexcDynamicQuestion.xcDynamicQuestionID = node.SelectSingleNode("xcDynamicQuestionID").InnerText;
                thexcDynamicQuestion.xcGovernanceTypeID = node.SelectSingleNode("xcGovernanceTypeID").InnerText;
                thexcDynamicQuestion.xcQuestionID = node.SelectSingleNode("xcQuestionID").InnerText;
                thexcDynamicQuestion.SortOrder = node.SelectSingleNode("SortOrder").InnerText;
                thexcDynamicQuestion.IsTopic = node.SelectSingleNode("IsTopic").InnerText;
                thexcDynamicQuestion.TopicQuestionId = node.SelectSingleNode("TopicQuestionId").InnerText;
                thexcDynamicQuestion.ParentQuestionId = node.SelectSingleNode("ParentQuestionId").InnerText;
                thexcDynamicQuestion.DataContractColumn = node.SelectSingleNode("DataContractColumn").InnerText;
                thexcDynamicQuestion.JobSubCode = node.SelectSingleNode("JobSubCode").InnerText;
                thexcDynamicQuestion.IsRequired = node.SelectSingleNode("IsRequired").InnerText;

                // Items keep file order; SortOrder is only stored as text and not applied here.
                items.Add(thexcDynamicQuestion);
            }

            return items;
        }

        /// <summary>
        /// Appends a new entry with a newly generated ID; the linked IDs are stored as given and
        /// not checked against the other files.
        /// </summary>
        public static void AddxcDynamicQuestion(string XmlPath, xcDynamicQuestion question)
        {
            //Create a new DOM object
            XmlDocument xmlDoc = new XmlDocument();
            //Load in the xml file
            xmlDoc.Load(XmlPath);

            //Create an xml element and add the child nodes, then append it to the bottom
            //of the xml file
            XmlNode newElem = xmlDoc.CreateElement("xcDynamicQuestion");
            XmlNode newElemID = xmlDoc.CreateElement("xcDynamicQuestionID");
            XmlNode newElemGovTypeID = xmlDoc.CreateElement("xcGovernanceTypeID");
            XmlNode newElemQuestionID = xmlDoc.CreateElement("xcQuestionID");
            XmlNode newElemSortOrder = xmlDoc.CreateElement("SortOrder");
            XmlNode newElemIsTopic = xmlDoc.CreateElement("IsTopic");
            XmlNode newElemTopicQuestionId = xmlDoc.CreateElement("TopicQuestionId");
            XmlNode newElemParentQuestionId = xmlDoc.CreateElement("ParentQuestionId");
            XmlNode newElemDataContractColumn = xmlDoc.CreateElement("DataContractColumn");
            XmlNode newElemJobSubCode = xmlDoc.CreateElement("JobSubCode");
            XmlNode newElemIsRequired = xmlDoc.CreateElement("IsRequired");
            

            //Use a Guid to create a unique ID
            newElemID.InnerText = Guid.NewGuid().ToString();
            // A null property gives an empty element.
            newElemGovTypeID.InnerText = question.xcGovernanceTypeID;
            newElemQuestionID.InnerText = question.xcQuestionID;
            newElemSortOrder.InnerText = question.SortOrder;
            newElemIsTopic.InnerText = question.IsTopic;
            newElemTopicQuestionId.InnerText = question.TopicQuestionId;
            newElemParentQuestionId.InnerText = question.ParentQuestionId;
            newElemDataContractColumn.InnerText = question.DataContractColumn;
            newElemJobSubCode.InnerText = question.JobSubCode;
            newElemIsRequired.InnerText = question.IsRequired;

            newElem.AppendChild(newElemID);
            newElem.AppendChild(newElemGovTypeID);
            newElem.AppendChild(newElemQuestionID);
            newElem.AppendChild(newElemSortOrder);
            newElem.AppendChild(newElemIsTopic);
            newElem.AppendChild(newElemTopicQuestionId);
            newElem.AppendChild(newElemParentQuestionId);
            newElem.AppendChild(newElemDataContractColumn);
            newElem.AppendChild(newElemJobSubCode);
            newElem.AppendChild(newElemIsRequired);

            // Throws if the file has no xcDynamicQuestions element.
            xmlDoc.SelectSingleNode("//xcDynamicQuestions").AppendChild(newElem);
            xmlDoc.Save(XmlPath);
        }




        /// <summary>
        /// Single() throws for a missing or duplicated ID.
        /// </summary>
        public static void UpdatexcDynamicQuestion(string XmlPath, xcDynamicQuestion question)
        {
            //Load the file using XML to LINQ so we can easily update the node
            XDocument myXDoc = XDocument.Load(XmlPath);
            //Query for the node to update
            XElement thisNode = (from q in myXDoc.Descendants("xcDynamicQuestion")
                                 where q.Element("xcDynamicQuestionID").Value.Equals(question.xcDynamicQuestionID)
                                 select q).Single();
            // The governance type link is not rewritten, so an entry cannot be moved to another
            // governance type this way.
            thisNode.Element("xcQuestionID").Value = question.xcQuestionID;
            thisNode.Element("SortOrder").Value = question.SortOrder;
            thisNode.Element("IsTopic").Value = question.IsTopic;
            thisNode.Element("TopicQuestionId").Value = question.TopicQuestionId;
            // Throws if the stored node has no ParentQuestionId element, because Element returns
            // null.
            thisNode.Element("ParentQuestionId").Value = question.ParentQuestionId;
            thisNode.Element("DataContractColumn").Value = question.DataContractColumn;
            thisNode.Element("JobSubCode").Value = question.JobSubCode;
            // Assigning null to any of these Values throws, so all properties must be non-null.
            thisNode.Element("IsRequired").Value = question.IsRequired;

            //Save the XML file            
            myXDoc.Save(XmlPath);
        }




        /// <summary>
        /// Removes only the first entry whose ID matches; the file is saved even when nothing was
        /// removed.
        /// </summary>
        public static void DeletexcDynamicQuestion(string XmlPath, string theGuid)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(XmlPath);

            XmlNode parent = xmlDoc.SelectSingleNode("//xcDynamicQuestions");

            XmlNodeList itemsToDelete = parent.SelectNodes("xcDynamicQuestion");
            //Loop through to retrieve the selected item to delete
            //then call the Remove method
            for (int i = 0; i < itemsToDelete.Count; i++)
            {
                // Exact, case-sensitive string comparison against the stored ID.
                if (itemsToDelete[i].SelectSingleNode("xcDynamicQuestionID").InnerText == theGuid)
                {
                    parent.RemoveChild(itemsToDelete[i]);
                    break;
                }
            }
            xmlDoc.Save(XmlPath);
        }

        #endregion
    }




    /// <summary>
    /// xcQuestion class
    /// </summary>
    /// <remarks>This class combines with the xcQuestion xml file to display a list
    /// of available 'base' questions to choose from when starting a questionnaire.
    /// Question types are Text, Boolean, Date, and Number</remarks>
    public class xcQuestion
    {
        /// <summary>
        /// All fields start null and are held as text, including values that are GUIDs.
        /// </summary>
        private string _xcQuestionID = null;

        /// <summary>
        /// xcQuestionID
        /// </summary>
        /// <remarks>An id (in guid format) used to uniquely identify each question</remarks>
        public string xcQuestionID
        {
            get { return _xcQuestionID; }
            set { _xcQuestionID = value; }
        }



        private string _QuestionText = null;

        /// <summary>
        /// QuestionText
        /// </summary>
        /// <remarks>The text of the question to be asked on the questionnaire</remarks>
        public string QuestionText
        {
            get { return _QuestionText; }
            set { _QuestionText = value; }
        }



        private string _DataType = null;

        /// <summary>
        /// DataType
        /// </summary>
        /// <remarks>The question type of the question on the questionnaire: Boolean, Date, Number, Text</remarks>
        public string DataType
        {
            get { return _DataType; }
            set { _DataType = value; }
        }



        private string _ControlSrc = null;

        /// <summary>
        /// ControlSrc
        /// </summary>
        /// <remarks>The custom usercontrol source for the question</remarks>
        public string ControlSrc
        {
            get { return _ControlSrc; }
            set { _ControlSrc = value; }
        }

        /// <summary>
        /// Not read or written by the file helpers in this document.
        /// </summary>
        private string _ListItems = null;

        /// <summary>
        /// ListItems
        /// </summary>
        /// <remarks>The listitems in Xml for the xcDQListBoxQuestion control</remarks>
        public string ListItems
        {
            get { return _ListItems; }
            set { _ListItems = value; }
        }

        private string _ResourceCode = null;

        /// <summary>
        /// ResourceCode
        /// </summary>
        /// <remarks>The ResourceCode used to find the custom ascx control bubble help resource</remarks>
        public string ResourceCode
        {
            get { return _ResourceCode; }
            set { _ResourceCode = value; }
        }

        
    }




    /// <summary>
    /// xcGovernanceType class
    /// </summary>
    /// <remarks>This class combines with the xcGovernanceType xml file to be the basis
    /// of all possible 'entries' into the system, whether it be a project, resource, or
    /// practice</remarks>
    public class xcGovernanceType
    {
        /// <summary>
        /// All values are held as text, including the ranks.
        /// </summary>
        private string _xcGovernanceTypeID = null;

        /// <summary>
        /// xcGovernanceTypeID
        /// </summary>
        /// <remarks>An id value, in guid format, used to uniquely identify each governance type</remarks>
        public string xcGovernanceTypeID
        {
            get { return _xcGovernanceTypeID; }
            set { _xcGovernanceTypeID = value; }
        }



        private string _Name = null;

        /// <summary>
        /// Name
        /// </summary>
        /// <remarks>The name of the governance type</remarks>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }



        private string _Description = null;

        /// <summary>
        /// Description
        /// </summary>
        /// <remarks>The description of the governance type</remarks>
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }


        private string _MinRank = null;

        /// <summary>
        /// MinRank
        /// </summary>
        /// <remarks>The Minimum Rank in the Rank column of bktRank</remarks>
        public string MinRank
        {
            get { return _MinRank; }
            set { _MinRank = value; }
        }



        private string _MaxRank = null;

        /// <summary>
        /// MaxRank
        /// </summary>
        /// <remarks>The Maximum Rank in the Rank column of bktRank</remarks>
        public string MaxRank
        {
            get { return _MaxRank; }
            set { _MaxRank = value; }
        }


        private string _DataContract = null;

        /// <summary>
        /// DataContract
        /// </summary>
        /// <remarks>The name of the Data Contract (XML file) that contains the created fields</remarks>
        public string DataContract
        {
            get { return _DataContract; }
            set { _DataContract = value; }
        }


        private string _JobType = null;

        /// <summary>
        /// JobType
        /// </summary>
        /// <remarks>The actual JobType this Governance Type is associated with</remarks>
        public string JobType
        {
            get { return _JobType; }
            set { _JobType = value; }
        }
    }




    /// <summary>
    /// xcDynamicQuestion class
    /// </summary>
    /// <remarks>This class combines with the xcDynamicQuestions xml file to hold all 
    /// question-to-governancetype associations</remarks>
    public class xcDynamicQuestion
    {
        /// <summary>
        /// All values are held as text, including SortOrder, IsTopic and IsRequired.
        /// </summary>
        private string _xcDynamicQuestionID = null;

        /// <summary>
        /// xcDynamicQuestionID
        /// </summary>
        /// <remarks>An id (in guid format) to uniquely identify each dynamic question to governance type association</remarks>
        public string xcDynamicQuestionID
        {
            get { return _xcDynamicQuestionID; }
            set { _xcDynamicQuestionID = value; }
        }



        private string _xcGovernanceTypeID = null;

        /// <summary>
        /// xcGovernanceTypeID
        /// </summary>
        /// <remarks>The id, in a guid format, that identifies the governance type with the question</remarks>
        public string xcGovernanceTypeID
        {
            get { return _xcGovernanceTypeID; }
            set { _xcGovernanceTypeID = value; }
        }



        private string _xcQuestionID = null;

        /// <summary>
        /// xcQuestionID
        /// </summary>
        /// <remarks>The id for the question from the xcQuestion xml file, that will be
        /// asked on the questionnaire for this particular governance type</remarks>
        public string xcQuestionID
        {
            get { return _xcQuestionID; }
            set { _xcQuestionID = value; }
        }


        private string _SortOrder = null;

        /// <summary>
        /// SortOrder
        /// </summary>
        /// <remarks>The numerical location/order where the question should be displayed on the
        /// questionnaire</remarks>
        public string SortOrder
        {
            get { return _SortOrder; }
            set { _SortOrder = value; }
        }

        private string _IsTopic = null;

        /// <summary>
        /// IsTopic
        /// </summary>
        /// <remarks>Indicates whether or not the question is considered a Topic as opposed to a
        /// question to be answered</remarks>
        public string IsTopic
        {
            get { return _IsTopic; }
            set { _IsTopic = value; }
        }

        private string _TopicQuestionId = null;

        /// <summary>
        /// TopicQuestionId
        /// </summary>
        /// <remarks>The xcDynamcQuestionID of the question that will appear immediately below the
        /// topic</remarks>
        public string TopicQuestionId
        {
            get { return _TopicQuestionId; }
            set { _TopicQuestionId = value; }
        }



        private string _ParentQuestionId = null;

        /// <summary>
        /// ParentQuestionId
        /// </summary>
        /// <remarks>The xcDynamcQuestionID of the parent question</remarks>
        public string ParentQuestionId
        {
            get { return _ParentQuestionId; }
            set { _ParentQuestionId = value; }
        }


        private string _DataContractColumn = null;

        /// <summary>
        /// DataContractColumn
        /// </summary>
        /// <remarks>The custom field InternalName to be used in your DataContract</remarks>
        public string DataContractColumn
        {
            get { return _DataContractColumn; }
            set { _DataContractColumn = value; }
        }


        private string _JobSubCode = null;

        /// <summary>
        /// JobSubCode
        /// </summary>
        /// <remarks>The JobSubCode for Project_Type Jobs</remarks>
        public string JobSubCode
        {
            get { return _JobSubCode; }
            set { _JobSubCode = value; }
        }


        private string _IsRequired = null;

        /// <summary>
        /// IsRequired
        /// </summary>
        /// <remarks>Determines whether or not the question will be required on the questionnaire</remarks>
        public string IsRequired
        {
            get { return _IsRequired; }
            set { _IsRequired = value; }
        }




    }

}
