<%@ WebHandler Language="C#" CodeBehind="with.ashx.cs" Class="syvitia.admin.page.ashx.with.with" %>
