using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using galsaRio.Logic;
using Telerik.Web.UI;

namespace Belvovan.Lib
{
    /// <summary>
    /// Helpers of the web controls library: settings, styles and state of groups of controls.
    /// </summary>
    public class LibCommon
    {
        public static string getAppSettings(string key)
        {
            return CoreCommon.getAppSettings(key);
        }

        public static string xc2string(object os)
        {
            return CoreCommon.xc2string(os);
        }

        /// <summary>
        /// A control with no style class gets its default one.
        /// </summary>
        public static void SetClass(IxcControl ctrl)
        {
            WebControl wc = ctrl as WebControl;
            if (wc != null && String.IsNullOrEmpty(wc.CssClass))
            {
                wc.CssClass = ctrl.GetDefaultClass();
            }
        }

        /// <summary>
        /// The skin named by the setting key, or the default when the setting is empty.
        /// </summary>
        public static void setSkin(RadComboBox ctrl, string key, string defaultSkin)
        {
            string skin = getAppSettings(key);
            ctrl.Skin = String.IsNullOrEmpty(skin) ? defaultSkin : skin;
        }

        /// <summary>
        /// The font family of the text setting (a comma separated list) where one is set.
        /// </summary>
        public static void SetFontNames(FontInfo font)
        {
            string names = getAppSettings("LITERALSFONTFAMILY");
            if (!String.IsNullOrEmpty(names))
            {
                font.Names = names.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public static void ToggleEnable(Control[] controls, bool enable)
        {
            foreach (Control ctrl in controls)
            {
                WebControl wc = ctrl as WebControl;
                if (wc != null)
                {
                    wc.Enabled = enable;
                }
            }
        }

        public static void CheckCheckboxes(bool check, IEnumerable<CheckBox> boxes)
        {
            foreach (CheckBox box in boxes)
            {
                box.Checked = check;
            }
        }

        /// <summary>
        /// Escapes a string to stand inside a quoted JavaScript literal (\ and ' as \\ and \').
        /// </summary>
        public static string JavaScriptEncode(string s)
        {
            return s.EncodeJavaScriptString();
        }
    }
}
