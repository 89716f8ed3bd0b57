<%@ Page Language="C#" Inherits="management_Settlementiframe" %>
<html>
<head runat="server"><title>CSTC Import</title><script type="text/javascript" src="common.js"></script></head>
<body>
<form id="form1" runat="server">
<table>
<tr><td>Settlement types</td><td>
<asp:CheckBox ID="chkN" runat="server" Text="N" />
<asp:CheckBox ID="chkW" runat="server" Text="W" />
<asp:CheckBox ID="chkA" runat="server" Text="A" />
<asp:CheckBox ID="chkQ" runat="server" Text="Q" />
<asp:CheckBox ID="chkB" runat="server" Text="B" />
<asp:CheckBox ID="chkL" runat="server" Text="L" />
<asp:CheckBox ID="chkX" runat="server" Text="X" />
<asp:CheckBox ID="chkD" runat="server" Text="D" />
<asp:CheckBox ID="chkO" runat="server" Text="O" />
<asp:CheckBox ID="chkZ" runat="server" Text="Z" />
<asp:CheckBox ID="chkU" runat="server" Text="U" />
<asp:CheckBox ID="chkP" runat="server" Text="P" />
</td></tr>
<tr><td>File (.csv or .txt)</td><td><asp:FileUpload ID="OFDSelectFile" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" /></td></tr>
</table>
<asp:Label ID="importstatus" runat="server" />
</form>
</body>
</html>
