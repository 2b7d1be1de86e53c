<%@ WebHandler Language="C#" CodeBehind="goods.ashx.cs" Class="syvitia.admin.page.ashx.goods.goods" %>
