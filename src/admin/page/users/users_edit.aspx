<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="users_edit.aspx.cs" Inherits="syvitia.admin.page.users.users_edit" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>用户详情</title>
</head>
<body>
    <form id="cardForm" runat="server">
        <table class="form">
            <tr>
                <td>昵称</td>
                <td><asp:TextBox ID="txtNickName" runat="server" ReadOnly="true"></asp:TextBox></td>
            </tr>
            <tr>
                <td>余额</td>
                <td><asp:TextBox ID="txtBalance" runat="server" ReadOnly="true"></asp:TextBox></td>
            </tr>
            <tr>
                <td>支付宝账号</td>
                <td><asp:TextBox ID="txtAlipayAccount" runat="server" ReadOnly="true"></asp:TextBox></td>
            </tr>
            <tr>
                <td>开户行</td>
                <td><asp:TextBox ID="txtOpeningBank" runat="server" ReadOnly="true"></asp:TextBox></td>
            </tr>
            <tr>
                <td>银行卡号</td>
                <td><asp:TextBox ID="txtBankCardNo" runat="server" ReadOnly="true"></asp:TextBox></td>
            </tr>
            <tr>
                <td>注册时间</td>
                <td><asp:TextBox ID="txtInsDateTime" runat="server" ReadOnly="true"></asp:TextBox></td>
            </tr>
        </table>
        <p><a href="users_list.aspx">返回</a></p>
    </form>
</body>
</html>
