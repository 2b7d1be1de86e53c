<%@ WebHandler Language="C#" CodeBehind="operLog.ashx.cs" Class="syvitia.admin.page.ashx.operLog.operLog" %>
