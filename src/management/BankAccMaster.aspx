<%@ Page Language="C#" Inherits="management_frmImportClosingRateNCDEX" %>
<html>
<head runat="server"><title>NCDEX Closing Rates Import</title><script type="text/javascript" src="common.js"></script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<asp:Panel ID="Panelmain" runat="server">
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
<ContentTemplate>
<table>
<tr><td>File type</td><td><asp:DropDownList ID="ddlFileList" runat="server">
<asp:ListItem Value="1" Text="CSV" /><asp:ListItem Value="2" Text="XLS" /></asp:DropDownList></td></tr>
<tr><td>File</td><td><asp:FileUpload ID="NCDEXSelectFile" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" /></td></tr>
</table>
<asp:Label ID="lblMessage" runat="server" />
</ContentTemplate>
<Triggers><asp:PostBackTrigger ControlID="BtnSave" /></Triggers>
</asp:UpdatePanel>
</asp:Panel>
</form>
</body>
</html>
