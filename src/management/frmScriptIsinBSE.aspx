<%@ Page Language="C#" Inherits="management_frmScriptIsinBSE" %>
<html>
<head runat="server"><title>Daily Margin Import</title><script type="text/javascript" src="common.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<table>
<tr><td>File name</td><td><asp:Label ID="Label2" runat="server" /></td></tr>
<tr><td>File</td><td><asp:FileUpload ID="OFDSelectFile" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" /></td></tr>
</table>
<asp:Label ID="importstatus" runat="server" />
</form>
</body>
</html>
