<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="testClient.aspx.cs" Inherits="syvitia.testClient" %>

<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>测试</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>已取得微信 access_token，小程序码图片保存在 /image/ 下。</p>
        <p>验证码：<asp:TextBox ID="lblVerificationCode" runat="server" ReadOnly="true"></asp:TextBox></p>
    </form>
</body>
</html>
