<%@ WebHandler Language="C#" CodeBehind="user.ashx.cs" Class="syvitia.admin.page.ashx.order.user" %>
