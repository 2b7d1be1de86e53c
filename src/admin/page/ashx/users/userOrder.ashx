<%@ WebHandler Language="C#" CodeBehind="userOrder.ashx.cs" Class="syvitia.admin.page.ashx.users.userOrder" %>
