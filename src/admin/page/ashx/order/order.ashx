<%@ WebHandler Language="C#" CodeBehind="order.ashx.cs" Class="syvitia.admin.page.ashx.order.order" %>
