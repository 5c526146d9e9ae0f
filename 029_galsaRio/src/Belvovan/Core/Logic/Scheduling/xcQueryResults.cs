/*
 * Plain public-field holders describing report parameters and their data sources. xcParameterInfo
 * holds one parameter's type, default, prompt, layout and dependency settings. xcDependentCtrls
 * and xcDDValues each hold one pair of the values that xcParameterInfo keeps as parallel lists.
 * xcFields is a List<string> that also carries a separate sField string.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Belvovan.Core.Logic.Scheduling
{
    public class xcParameterInfo
    {
        public string sName;
        /// <summary>
        /// sVersions has no initializer, so it stays null until it is assigned.
        /// </summary>
        public List<int> sVersions;
        public string sDataType;
        public string sDefaultValue;
        public string sSetName;
        public string sSetValue;
        public string sSetDisplay;
        public string sPrompt;
        public bool bHidden;
        public bool bAllowBlank;
        public string sControlType;
        public string sValidationType;
        public string sResourceName;
        public string sLabelColumn;
        public string sControlColumn;
        public string sControlOption;
        public string sRow;
        public string sLabelWidth;
        public string sControlWidth;
        public string sControlHeight;
        public VerticalAlignment sVerticalAlignment;
        public List<string> choiceList;
        public int nSequence;
        public string sHelpResourceName;
        public bool hasDependents;
        /// <summary>
        /// These four lists start empty, so callers can Add to them without a null check;
        /// sDependentControlId pairs with sEnableRule, and sDDValue pairs with sDDLabel.
        /// </summary>
        public List<string> sDependentControlId = new List<string>();
        public List<string> sEnableRule = new List<string>();
        public List<string> sDDValue = new List<string>();
        public List<string> sDDLabel = new List<string>();

        public bool hiddenForHosted;
        public bool inAdvancedPanel;
        public string sLabelOrientation;
    }
    public class xcDependentCtrls
    {
        public string sDependentControlId;
        public string sEnableRule;
    }
    public class xcDDValues
    {
        public string sDDValue;
        public string sDDLabel;
    }
    public class xcDDDataSet
    {
        public string sSetName;
        public string sSetValue;
        public string sSetDisplay;
    }
    public class xcDflt
    {
        public string sDefaultValue;
    }
    public class xcFields : List<string>
    {
        public string sField;
    }

    
}
