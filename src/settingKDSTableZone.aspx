<%@ Page Language="C#" AutoEventWireup="true" CodeFile="settingKDSTableZone.aspx.cs" Inherits="Preferences_settingKDSTableZone" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>KDS Setting Table Zone</title>
    <script type="text/javascript">
        // The pager links call this as they open another page.
        function submitForm() { document.body.style.cursor = 'wait'; }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <h3><asp:Label ID="Label1" runat="server" /></h3>
        <asp:Label ID="lbError" runat="server" ForeColor="Red" />
        <p><asp:DropDownList ID="ddListShop" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddListShop_SelectedIndexChanged" /></p>
        <p><asp:Button ID="btnSave1" runat="server" Text="Save" OnClick="btnSave1_Click" /></p>
        <div id="showReport" runat="server"></div>
        <p><asp:Button ID="btnSave2" runat="server" Text="Save" OnClick="btnSave2_Click" /></p>
    </form>
</body>
</html>
