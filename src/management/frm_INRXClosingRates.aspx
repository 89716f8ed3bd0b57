<%@ Page Language="C#" Inherits="management_frm_INRXClosingRates" %>
<html>
<head runat="server"><title>INRX Closing Rates Import</title><script type="text/javascript" src="common.js"></script>
<script type="text/javascript">
function HideShowGrid(show) { document.getElementById('divMissing').style.display = show == '1' ? 'block' : 'none'; }
</script></head>
<body>
<form id="form1" runat="server">
<table>
<tr><td>File</td><td><asp:FileUpload ID="OFDSelectFile" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" /></td></tr>
</table>
<div id="divMissing" style="display:none">Products not found:
<asp:GridView ID="GvMissingProducts" runat="server" AutoGenerateColumns="true" /></div>
</form>
</body>
</html>
