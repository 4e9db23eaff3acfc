<%@ Page Language="C#" AutoEventWireup="true" CodeFile="settingDeliveryAddress.aspx.cs" Inherits="Preferences_settingDeliveryAddress" %>

<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Delivery Address Area</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h2><asp:Label ID="lbHeader" runat="server" /></h2>
        <asp:Label ID="lbError" runat="server" />

        <div id="divLV1" runat="server">
            <table>
                <tr><td>Address Area LV1 Code</td><td><asp:TextBox ID="txtAreaLV1Code" runat="server" /></td></tr>
                <tr><td>Address Area LV1 Name</td><td><asp:TextBox ID="txtAreaLV1Name" runat="server" /></td></tr>
            </table>
            <asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="btnAdd_Click" />
            <asp:Button ID="btnEdit" runat="server" Text="Save" OnClick="btnEdit_Click" />
            <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
            <asp:Label ID="lbTable" runat="server" />
        </div>

        <div id="divLV2" runat="server">
            <table>
                <tr><td>Address Area LV1</td><td><asp:DropDownList ID="ddListAreaLV1" runat="server" /></td></tr>
                <tr><td>Address Area LV2 Code</td><td><asp:TextBox ID="txtAreaLV2Code" runat="server" /></td></tr>
                <tr><td>Address Area LV2 Name</td><td><asp:TextBox ID="txtAreaLV2Name" runat="server" /></td></tr>
            </table>
            <asp:Button ID="btnAddLv2" runat="server" Text="Add" OnClick="btnAddLv2_Click" />
            <asp:Button ID="btnEditLv2" runat="server" Text="Save" OnClick="btnEditLv2_Click" />
            <asp:Button ID="btnCancelLv2" runat="server" Text="Cancel" OnClick="btnCancelLv2_Click" />
            <asp:Label ID="lbTableLv2" runat="server" />
        </div>

        <div id="divLV3" runat="server">
            <table>
                <tr><td>Address Area LV2</td><td><asp:DropDownList ID="ddListAreaLV2" runat="server" /></td></tr>
                <tr><td>Address Area LV3 Code</td><td><asp:TextBox ID="txtAreaLV3Code" runat="server" /></td></tr>
                <tr><td>Address Area LV3 Name</td><td><asp:TextBox ID="txtAreaLV3Name" runat="server" /></td></tr>
                <tr id="isFull1" runat="server"><td>Soi</td><td><asp:TextBox ID="txtSoi" runat="server" /></td></tr>
                <tr id="isFull2" runat="server"><td>Moo</td><td><asp:TextBox ID="txtMoo" runat="server" /></td></tr>
                <tr id="isFull3" runat="server"><td>Address</td><td><asp:TextBox ID="txtAddress" runat="server" /></td></tr>
                <tr id="isFull4" runat="server"><td>District</td><td><asp:TextBox ID="txtDistrict" runat="server" /></td></tr>
                <tr id="isFull5" runat="server"><td>City</td><td><asp:TextBox ID="txtCity" runat="server" /></td></tr>
                <tr id="isFull6" runat="server"><td>Province</td><td><asp:DropDownList ID="ddListProvince" runat="server" /></td></tr>
                <tr id="isFull7" runat="server"><td>Zip Code</td><td><asp:TextBox ID="txtZipCode" runat="server" /></td></tr>
            </table>
            <asp:Button ID="btnAddLv3" runat="server" Text="Add" OnClick="btnAddLv3_Click" />
            <asp:Button ID="btnEditLv3" runat="server" Text="Save" OnClick="btnEditLv3_Click" />
            <asp:Button ID="btnCancelLv3" runat="server" Text="Cancel" OnClick="btnCancelLv3_Click" />
            <asp:Label ID="lbTableLv3" runat="server" />
        </div>
    </form>
</body>
</html>
