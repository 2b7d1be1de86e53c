<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="login.aspx.cs" Inherits="syvitia.admin.page.login" %>

<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>后台登录</title>
</head>
<body>
    <form id="loginForm" runat="server">
        <h2>后台登录</h2>
        <table>
            <tr>
                <td>用户名</td>
                <td><asp:TextBox ID="txtName" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>密码</td>
                <td><asp:TextBox ID="txtPassword" runat="server" TextMode="Password"></asp:TextBox></td>
            </tr>
            <tr>
                <td></td>
                <td>
                    <asp:CheckBox ID="chkRememberMe" runat="server" Text="记住我" onclick="syncRememberMe()" />
                    <input type="hidden" id="rememberMe" runat="server" value="0" />
                </td>
            </tr>
            <tr>
                <td></td>
                <td><asp:Button ID="btnSubmit" runat="server" Text="登录" OnClick="btnSubmit_Click" OnClientClick="syncRememberMe();" /></td>
            </tr>
        </table>
    </form>
    <script type="text/javascript">
        // 勾选“记住我”时隐藏域 rememberMe 为 1（代码隐藏读 Request["rememberMe"]）
        function syncRememberMe() {
            document.getElementById('rememberMe').value = document.getElementById('chkRememberMe').checked ? '1' : '0';
        }
    </script>
</body>
</html>
