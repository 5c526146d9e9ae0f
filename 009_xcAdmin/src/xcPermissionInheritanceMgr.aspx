<%@ Page Language="C#" Inherits="xcAdmin.xcPermissionInheritanceMgr" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<xc:xcRadioButton ID="rbRestore" runat="server" GroupName="Inheritance" />
<xc:xcRadioButton ID="rbBreak" runat="server" GroupName="Inheritance" />
<xc:xcRadioButton ID="rbCopy" runat="server" GroupName="BreakMode" />
<xc:xcRadioButton ID="rbLeave" runat="server" GroupName="BreakMode" />
<xc:xcCheckBox ID="cbChildsOnly" runat="server" />
</asp:Content>
