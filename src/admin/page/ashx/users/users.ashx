<%@ WebHandler Language="C#" CodeBehind="users.ashx.cs" Class="syvitia.admin.page.ashx.users.users" %>
