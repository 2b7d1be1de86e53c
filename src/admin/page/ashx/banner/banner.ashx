<%@ WebHandler Language="C#" CodeBehind="banner.ashx.cs" Class="syvitia.admin.page.ashx.banner.banner" %>
