<%@ WebHandler Language="C#" CodeBehind="admin.ashx.cs" Class="syvitia.admin.page.ashx.admin.admin" %>
