<%@ Page Language="C#" Inherits="management_trade" %>
<html>
<head runat="server"><title>Trades</title>
<script type="text/javascript">
function Disable(which) {
    var ids = which == 'P' ? ['lnkFirst', 'lnkPrev'] : ['lnkNext', 'lnkLast'];
    for (var i = 0; i < ids.length; i++) { var a = document.getElementById(ids[i]); if (a) { a.removeAttribute('href'); a.style.color = 'gray'; } }
}
function ChangeRowColorgrid(rowId, count) {
    for (var i = 0; i < count; i++) { var r = document.getElementById('row' + i); if (r) r.style.backgroundColor = ''; }
    document.getElementById(rowId).style.backgroundColor = '#ffe4b5';
}
</script></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<asp:GridView ID="grdTradeProcess" runat="server" AutoGenerateColumns="true" AllowPaging="true" PageSize="5" OnRowCreated="grdTradeProcess_RowCreated">
<PagerSettings Visible="false" />
</asp:GridView>
<asp:LinkButton ID="lnkFirst" runat="server" CommandName="First" OnCommand="NavigationLink_Click" Text="First" />
<asp:LinkButton ID="lnkPrev" runat="server" CommandName="Prev" OnCommand="NavigationLink_Click" Text="Prev" />
<asp:LinkButton ID="lnkPage1" runat="server" CommandName="0" OnCommand="NavigationLink_Click" Text="1" />
<asp:LinkButton ID="lnkPage2" runat="server" CommandName="1" OnCommand="NavigationLink_Click" Text="2" />
<asp:LinkButton ID="lnkPage3" runat="server" CommandName="2" OnCommand="NavigationLink_Click" Text="3" />
<asp:LinkButton ID="lnkNext" runat="server" CommandName="Next" OnCommand="NavigationLink_Click" Text="Next" />
<asp:LinkButton ID="lnkLast" runat="server" CommandName="Last" OnCommand="NavigationLink_Click" Text="Last" />
<asp:HiddenField ID="CurrentPage" runat="server" /><asp:HiddenField ID="TotalPages" runat="server" />
<br />
<asp:Button ID="btncancel" runat="server" Text="Cancel" OnClick="btncancel_Click" />
<asp:Button ID="btnremaining" runat="server" Text="Remaining" OnClick="btnremaining_Click" />
<asp:Button ID="btndefault" runat="server" Text="Default" OnClick="btndefault_Click" />
</form>
</body>
</html>
