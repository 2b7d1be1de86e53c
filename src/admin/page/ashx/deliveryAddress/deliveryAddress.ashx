<%@ WebHandler Language="C#" CodeBehind="deliveryAddress.ashx.cs" Class="syvitia.admin.page.ashx.deliveryAddress.deliveryAddress" %>
