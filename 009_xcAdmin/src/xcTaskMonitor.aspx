<%@ Page Language="C#" Inherits="xcAdmin.xcTaskMonitor" MasterPageFile="~/xcAdminActions.Master" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="ScheduleTaskDetail" Src="~/ScheduleTaskDetail.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<asp:UpdatePanel ID="UpdatePanel2" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcPanel ID="pnlScheduleTasks" runat="server" />
<uc:ScheduleTaskDetail ID="ctrlScheduleTasks" runat="server" />
</asp:Content>
