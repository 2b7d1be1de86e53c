<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="welcome.aspx.cs" Inherits="syvitia.admin.page.welcome" %>

<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>欢迎</title>
</head>
<body>
    <h2>欢迎使用后台管理系统</h2>
    <p>请从左侧菜单选择要管理的内容。</p>
</body>
</html>
