<%@ WebHandler Language="C#" CodeBehind="menu.ashx.cs" Class="syvitia.admin.page.ashx.menu.menu" %>
