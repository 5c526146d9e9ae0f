<%@ Control Language="C#" Inherits="Belvovan.Lib.xcPeoplePickerControl" %>
<%@ Register TagPrefix="xc" Namespace="Belvovan.Lib" Assembly="xcAdmin" %>
<asp:PlaceHolder ID="ControlPlaceHolder" runat="server" />
<asp:ImageButton ID="pplEditor_checkNames" runat="server" />
<asp:ImageButton ID="btnBrowse" runat="server" />
<asp:ImageButton ID="btnCustomSelection" runat="server" OnClick="btnCustomSelection_Click" />
<asp:Label ID="lblWarningMessage" runat="server" />
<xc:xcLabel ID="lblProfileProp" runat="server" />
<input type="hidden" runat="server" id="hiddenprofileprop" />
<xc:xcListBox ID="pplEditorList" runat="server" />
<asp:ImageButton ID="btnAddUser" runat="server" OnClick="btnAddUser_Click" />
<asp:ImageButton ID="btnCancelUser" runat="server" OnClick="btnCancelUser_Click" />
<asp:HiddenField ID="Version" runat="server" />
