<%@ Page Language="C#" Inherits="management_MarginHoldback" %>
<html>
<head runat="server"><title>Margin Holdback</title></head>
<body>
<form id="form1" runat="server">
<asp:GridView ID="grdMarginHoldBack" runat="server" AutoGenerateColumns="true" />
</form>
</body>
</html>
