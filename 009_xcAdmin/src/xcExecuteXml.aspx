<%@ Page Language="C#" Inherits="xcAdmin.xcExecuteXml" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="Uploader" Src="~/Uploader.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:PlaceHolder ID="phCopyXML" runat="server" />
<xc:xcPanel ID="CopyXML" runat="server" />
<xc:xcLabel ID="XcLabel4" runat="server" />
<xc:xcLabel ID="XcLabel1" runat="server" />
<xc:xcLabel ID="XcLabel3" runat="server" />
<xc:xcTextBox ID="txtXmlPath" runat="server" />
<asp:PlaceHolder ID="phUploadControl" runat="server" />
<xc:xcLabel ID="XcLabel2" runat="server" />
<xc:xcLabel ID="XcLabel5" runat="server" />
<uc:Uploader ID="upload" runat="server" />
</asp:Content>
