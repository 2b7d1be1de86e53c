<%@ WebHandler Language="C#" CodeBehind="inOutDetail.ashx.cs" Class="syvitia.admin.page.ashx.inOutDetail.inOutDetail" %>
