<%@ Page Language="C#" Inherits="management_GenerateCFMTM" %>
<html>
<head id="Head1" runat="server"><title>Generate CF MTM</title><script type="text/javascript" src="common.js"></script>
<script type="text/javascript">
function AlertRecord() { alert('CF MTM Generated Successfully'); }
</script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="false" />
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
<ContentTemplate>
<table>
<tr><td>From</td><td><dxe:ASPxDateEdit ID="dtFrom" runat="server" EditFormatString="dd-MM-yyyy" /></td></tr>
<tr><td>To</td><td><dxe:ASPxDateEdit ID="dtTo" runat="server" EditFormatString="dd-MM-yyyy" /></td></tr>
<tr><td colspan="2"><asp:Button ID="btnGenerateposition" runat="server" Text="Generate" OnClick="btnGenerateposition_Click" /></td></tr>
</table>
</ContentTemplate>
</asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="UpdatePanel1"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</form>
</body>
</html>
