/*
 * Reads and writes per-user interface preferences through CommonC's personal info store: a panel
 * size kept as a small XML document under "PANELSIZES", and a navigation mode string under
 * "NAVIGATIONMODE". SwitchMenus turns a menu switch command into the two flags that
 * SaveNavMode2Person expects, and SaveNavMode2Person reads the current mode, moves it to the next
 * one and writes it back.
 */
using System;

using Belvovan.SPAccessCore;
using cpPresenter.IView;
using galsaRio.Logic;
using Belvovan.SPAccessAdmin;
using Belvovan.CommonCore;
using Belvovan.Lib;
using System.Xml;
using quaveRex.Logic.CommonProcessing;

namespace cpPresenter.Presenter
{
    public class MainCtrlr : xcBaseController
    {
        IMainView view;
        public MainCtrlr(IMainView aview)
            : base(aview)
        {
            view = aview;
        }

        /// <summary>
        /// Returns {height, width}. When nothing is stored for the current user, both values stay
        /// 0. Int32.Parse throws if a stored attribute is not an integer.
        /// </summary>
        public int[] GetSizeFromPerson()
        {
            int[] result = new int[2];
            XmlDocument myDoc = CommonC.GetPersonalInfo(SPAccessC.GetUserName(), "PANELSIZES");
            if (myDoc != null)
            {
                result[0] = Int32.Parse(myDoc.FirstChild.Attributes["height"].Value);
                result[1] = Int32.Parse(myDoc.FirstChild.Attributes["width"].Value);
            }
            return result;

        }

        public static void SaveSize2Person(int height, int width)
        {
            MainCtrlr.SaveSize2Person(SPAccessC.GetUserName(), height, width);
        }

        /// <summary>
        /// Builds a one-element document, &lt;PanelSize height="..." width="..."/&gt;.
        /// GetSizeFromPerson reads this shape back through FirstChild.
        /// </summary>
        public static void SaveSize2Person(String UserName, int height, int width)
        {
            XmlDocument myDoc = new XmlDocument();
            XmlElement myE = myDoc.CreateElement("PanelSize");
            myE.SetAttribute("height", height.ToString());
            myE.SetAttribute("width", width.ToString());
            myDoc.AppendChild(myE);

            CommonC.SetPersonalInfo(myDoc, UserName, "", null, "PANELSIZES");
        }

        /// <summary>
        /// An empty or missing stored value falls back to "C".
        /// </summary>
        public static String GetNavModeForPerson()
        {
            String values = CommonC.GetPersonalValue("NAVIGATIONMODE");
            if (String.IsNullOrEmpty(values))
            {
                values = "C";
            }
            return values;
        }


        /// <summary>
        /// Turning the ribbon on changes only "C" to "B", and turning it off sets any other mode to
        /// "C". The context-menu switch works the same way, with "R" in place of "C". For example,
        /// stored "B" with switchRibbon false and switchOff true gives "R". Every other combination
        /// leaves the mode unchanged.
        /// </summary>
        public static void SaveNavMode2Person(bool switchRibbon, bool switchOff)
        {
            String navMode = GetNavModeForPerson();
            if (switchRibbon)
            {
                if (!switchOff && navMode == "C")
                {
                    navMode = "B";
                }
                else if (switchOff && navMode != "C")
                {
                    navMode = "C";
                }
            }
            else
            {
                if (!switchOff && navMode == "R")
                {
                    navMode = "B";
                }
                else if (switchOff && navMode != "R")
                {
                    navMode = "R";
                }
            }
            CommonC.SetPersonalValue("NAVIGATIONMODE", navMode);
        }

        /// <summary>
        /// Any command that starts with "RIBBON" is a ribbon switch, and only "RIBBONOFF" turns it
        /// off. Every other command is a context-menu switch, which is off only for
        /// "CONTEXTMENUSOFF". The old value is read before saving, so the result is true only when
        /// no mode had been stored before this call.
        /// </summary>
        public static bool SwitchMenus(String menuSwitch)
        {
            bool isRibbon = menuSwitch.StartsWith("RIBBON");

            bool switchOff = false;
            if (isRibbon)
                switchOff = menuSwitch == "RIBBONOFF";
            else
                switchOff = menuSwitch == "CONTEXTMENUSOFF";

            String oldValue = CommonC.GetPersonalValue("NAVIGATIONMODE");
          
            MainCtrlr.SaveNavMode2Person(isRibbon, switchOff);
           
            if (oldValue != null)
                return false;
            else return true;


        }
    }

    
}
