<%@ WebHandler Language="C#" CodeBehind="userRela.ashx.cs" Class="syvitia.admin.page.ashx.users.userRela" %>
