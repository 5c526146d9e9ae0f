using System;

namespace Belvovan.CommonCore.Export
{
    /// <summary>
    /// One parameter an export lists, shown as "name: value".
    /// </summary>
    [Serializable]
    public class ExportParameter
    {
        public string FieldName { get; set; }
        public string FieldValue { get; set; }

        public override string ToString()
        {
            return FieldName + ": " + FieldValue;
        }
    }
}
