/*
 * Runs copy actions described in an XML file and offers general XML serialization helpers. Run
 * reads the text of the first Action element; for CopySite or CopyList it deserializes the file
 * into a list of MovingSiteParameters, stamps each entry with the task id, and sends the
 * re-serialized list to the admin service's CopyMove. The service's result string is analysed into
 * flags, and Run returns true when the result asks to exit or cancel. Any other action type does
 * nothing and returns true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Belvovan.AdminBridge.Logic.Operations;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Telerik.Reporting;
using xcAdmin.xcAdminService;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Workflow;
using static galsaRio.Logic.SiteActions;
using System.Xml.XPath;
using Microsoft.SharePoint.Taxonomy;
using Belvovan.Core.Logic;
namespace xcAdmin.Logic
{
    public class XmlActions
    {
        
        /// <summary>
        /// A new dictionary is built on each call; both supported action names map to the same list
        /// type.
        /// </summary>
        public static Dictionary<string, Type> GetActionDictionary()
        {
            Dictionary<string, Type> dic = new Dictionary<string, Type>(){
                {"CopySite" , typeof(List<MovingSiteParameters>)},
                {"CopyList" , typeof(List<MovingSiteParameters>)}
            };
            return dic;
        }
        /// <summary>
        /// Loads the whole file and returns the text of the first Action element at any depth, or
        /// an empty string if there is none.
        /// </summary>
        protected static string GetActionType(String fileName)
        { 
            IEnumerable<XElement> el =
                from c in XDocument.Load(fileName).Descendants("Action")
                select c;

            string actionType = "";
            foreach (XElement xEle in el)
            {
                actionType = xEle.Value;
                break  ;

            }
            return actionType;

        }
        public static bool Run(string fileName, string taskID)
        {
            string actionType = GetActionType(fileName);
            XmlTextReader readerx=null;
            try
            {
                
                
                if (actionType == "CopySite" || actionType == "CopyList")
                {
                    XmlSerializer deserializer = new XmlSerializer(GetActionDictionary()[actionType]);
                    
                    readerx = new XmlTextReader(fileName);
                    // With no resolver, external entities and DTD references in the file are not
                    // fetched.
                    readerx.XmlResolver = null;
                    xcAdminService.xcActionSvc  svc = Actions.InitializeAdminService("", 36000000);
                    List<MovingSiteParameters> moveParameters =
                        (List<MovingSiteParameters>) deserializer.Deserialize(readerx);
                    foreach (MovingSiteParameters mp in moveParameters)
                    {
                        // new Guid throws FormatException when taskID is not in GUID format,
                        // before anything is sent to the service.
                        mp.TaskID = new Guid (taskID);
                    }
                    string resultStr = svc.CopyMove(galsaRio.Logic.CoreCommon.SerializeObjectToXML(moveParameters, typeof (List<MovingSiteParameters>) ) );
                    bool suc = true;
                    StringBuilder errors = new StringBuilder();
                    bool exitLoop = false;
                    bool cancelLoop = false;
                    // The ref flags are set by the analysis; suc and errors are filled but not
                    // used by Run.
                    CPCopyMove.CopyMoveResultAnalize(resultStr, ref suc, ref errors, ref exitLoop, ref cancelLoop);
                    if (cancelLoop || exitLoop)
                    { return true; }
                    return false;
                }


            }
            finally
            {
                // The reader is closed even when deserialization or the service call throws; such
                // exceptions still reach the caller.
                if (readerx != null)
                    readerx.Close();
            }
            
            
            
            return true;
        }
        /// <summary>
        /// CreateText creates or overwrites the file; if serialization throws, the method returns
        /// silently and the file created by CreateText is left in place.
        /// </summary>
        public static void Serialize<T>(String path, String fileName, T obj)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamWriter writer = System.IO.File.CreateText(Path.Combine(path, fileName)))
            {
                try
                {
                    serializer.Serialize(writer, obj);
                }
                catch (Exception )
                {
                    
                    return;
                }
            }
        }
        /// <summary>
        /// Exceptions from opening or deserializing the file reach the caller; the result is cast
        /// to T.
        /// </summary>
        public static T Deserialize<T>(String pathFile)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
           
            Object deserialized = null;
            using (StreamReader reader = new StreamReader(pathFile))
            {
                deserialized = serializer.Deserialize(reader);
            }
            return (T)deserialized;
        }
    }
}
