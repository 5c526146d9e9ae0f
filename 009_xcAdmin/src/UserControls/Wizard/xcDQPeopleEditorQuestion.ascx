<%@ Control Language="C#" Inherits="xcAdmin.xcDQPeopleEditorQuestion" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<%@ Register TagPrefix="uc" TagName="PeopleEditorControl" Src="~/UserControls/PeopleEditorControl.ascx" %>
<asp:UpdatePanel ID="updUC" runat="server" UpdateMode="Conditional"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<xc:xcLabel ID="dqQuestion" runat="server" />
<uc:PeopleEditorControl ID="dqAnswer" runat="server" />
<xc:xcLabel ID="lblRequired" runat="server" />
