<%@ Page Language="C#" Inherits="management_BSECADetail" %>
<html>
<head id="Head1" runat="server"><title>BSE CA Detail Import</title><script type="text/javascript" src="common.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<asp:Panel ID="Panelmain" runat="server">
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
<ContentTemplate>
<table>
<tr><td><asp:Label ID="Label2" runat="server" Text="BSE corporate action detail file" /></td>
<td><asp:FileUpload ID="OFDSelectFile" runat="server" /></td></tr>
<tr id="trYesNo" runat="server"><td colspan="2"><asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" /></td></tr>
</table>
<asp:Label ID="importstatus" runat="server" /><asp:Label ID="lblMessage" runat="server" />
</ContentTemplate>
<Triggers><asp:PostBackTrigger ControlID="BtnSave" /></Triggers>
</asp:UpdatePanel>
</asp:Panel>
</form>
</body>
</html>
