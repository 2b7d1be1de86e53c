<%@ WebHandler Language="C#" CodeBehind="operLogDtl.ashx.cs" Class="syvitia.admin.page.ashx.operLog.operLogDtl" %>
