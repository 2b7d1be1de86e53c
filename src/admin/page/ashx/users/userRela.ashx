<%@ WebHandler Language="C#" CodeBehind="users.userRela.ashx.cs" Class="syvitia.admin.page.ashx.users.userRela" %>
