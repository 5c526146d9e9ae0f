namespace xcAdmin
{
    public partial class xcExecuteXml
    {
        protected global::System.Web.UI.WebControls.PlaceHolder phCopyXML;

        protected global::Belvovan.Lib.xcPanel CopyXML;

        protected global::Belvovan.Lib.xcLabel XcLabel4;

        protected global::Belvovan.Lib.xcLabel XcLabel1;

        protected global::Belvovan.Lib.xcLabel XcLabel3;

        protected global::Belvovan.Lib.xcTextBox txtXmlPath;

        protected global::System.Web.UI.WebControls.PlaceHolder phUploadControl;

        protected global::Belvovan.Lib.xcLabel XcLabel2;

        protected global::Belvovan.Lib.xcLabel XcLabel5;

        protected Uploader upload;
    }
}
