<%@ Page Language="C#" Inherits="xcAdmin.xcAssociateWorkflow" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="lblSource" runat="server" />
<xc:xcDropDownList ID="workflowDropDown" runat="server" />
<xc:xcHyperLink ID="lnkWorkflows" runat="server" />
<asp:UpdatePanel ID="UpdatePanelReusable" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:PlaceHolder ID="phWorkflowAction" runat="server" />
<xc:xcCheckBox ID="chkDeleteTemplate" runat="server" />
<asp:UpdatePanel ID="updFilters" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<asp:PlaceHolder ID="phMatchBy" runat="server" />
<xc:xcLabel ID="lblMatchby" runat="server" />
<asp:PlaceHolder ID="phRemoveFilters" runat="server" />
<xc:xcRadioButton ID="rbNameAndTemplate" runat="server" />
<xc:xcRadioButton ID="rbNameOnly" runat="server" />
<xc:xcRadioButton ID="rbTemplateOnly" runat="server" />
<asp:PlaceHolder ID="phLimitsTitle" runat="server" />
<xc:xcLabel ID="TargetLimits" runat="server" />
<asp:PlaceHolder ID="phConentTypeFilter" runat="server" />
<xc:xcLabel ID="xcCTypes" runat="server" />
<xc:xcTextBox ID="txtCTypes" runat="server" />
<asp:PlaceHolder ID="phListFilters" runat="server" />
<xc:xcLabel ID="lblListName" runat="server" />
<xc:xcTextBox ID="txtListName" runat="server" />
<xc:xcLabel ID="lblListType" runat="server" />
<xc:xcListBox ID="lstListTypes" runat="server" />
</asp:Content>
