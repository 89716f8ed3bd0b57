<%@ Page Language="C#" Inherits="management_SpotExpiry" %>
<html>
<head runat="server"><title>Spot Expiry</title><script type="text/javascript" src="common.js"></script>
<script type="text/javascript">
function RecordDisplay(msg) { alert(msg); }
function AssetChoice() { document.getElementById('trAsset').style.display = document.getElementById('rdbAssetAll').checked ? 'none' : ''; }
</script></head>
<body onload="AssetChoice()">
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="false" />
<table>
<tr><td>Date</td><td><dxe:ASPxDateEdit ID="GenDate" runat="server" EditFormatString="dd-MM-yyyy" /></td></tr>
<tr><td>Asset</td><td><asp:RadioButton ID="rdbAssetAll" runat="server" GroupName="Asset" Text="All" Checked="true" onclick="AssetChoice()" />
<asp:RadioButton ID="rdbAssetSelected" runat="server" GroupName="Asset" Text="Selected" onclick="AssetChoice()" /></td></tr>
<tr id="trAsset"><td>Asset ID</td><td><asp:TextBox ID="txtAsset_hidden" runat="server" /></td></tr>
<tr><td colspan="2"><asp:CheckBox ID="ChkRollBack" runat="server" Text="Roll Back" /></td></tr>
<tr><td colspan="2"><asp:Button ID="BtnGenerate" runat="server" Text="Generate" OnClick="BtnGenerate_Click" /></td></tr>
</table>
</form>
</body>
</html>
