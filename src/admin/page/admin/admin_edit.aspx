<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="admin_edit.aspx.cs" Inherits="syvitia.admin.page.admin.admin_edit" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>管理员编辑</title>
</head>
<body>
    <form id="adminForm" runat="server">
        <table class="form">
            <tr>
                <td>管理员名称</td>
                <td><asp:TextBox ID="txtAdminName" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>角色</td>
                <td><asp:DropDownList ID="ddlRoleId" runat="server"></asp:DropDownList></td>
            </tr>
            <tr>
                <td>密码</td>
                <td><asp:TextBox ID="txtPassword" runat="server" TextMode="Password"></asp:TextBox></td>
            </tr>
            <tr>
                <td></td>
                <td>
                    <asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" />
                    <a href="admin_list.aspx">返回</a>
                </td>
            </tr>
        </table>
    </form>
</body>
</html>
