<%@ Page Language="C#" Inherits="management_testin" %>
<html>
<head runat="server"><title>testin</title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
