<%@ Page Language="C#" Inherits="management_MCXTRADES" %>
<html>
<head runat="server"><title>MCX Trades</title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
