<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="modify_password.aspx.cs" Inherits="syvitia.admin.page.admin.modify_password" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>修改密码</title>
</head>
<body>
    <form id="modifyPasswordForm" runat="server" onsubmit="return checkPassword();">
        <table class="form">
            <tr>
                <td>旧密码</td>
                <td><asp:TextBox ID="txtPassword" runat="server" TextMode="Password"></asp:TextBox></td>
            </tr>
            <tr>
                <td>新密码</td>
                <td><asp:TextBox ID="txtNewPassword" runat="server" TextMode="Password"></asp:TextBox></td>
            </tr>
            <tr>
                <td>确认新密码</td>
                <td><asp:TextBox ID="txtNewPasswordConfirm" runat="server" TextMode="Password"></asp:TextBox></td>
            </tr>
            <tr>
                <td></td>
                <td><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" /></td>
            </tr>
        </table>
    </form>
    <script type="text/javascript">
        function checkPassword() {
            var a = document.getElementById('txtNewPassword').value;
            var b = document.getElementById('txtNewPasswordConfirm').value;
            if (a === '' || a !== b) {
                alert('两次输入的新密码不一致');
                return false;
            }
            return true;
        }
    </script>
</body>
</html>
