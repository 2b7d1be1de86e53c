<%@ WebHandler Language="C#" CodeBehind="confirmReceipt.ashx.cs" Class="syvitia.admin.page.ashx.auto.confirmReceipt" %>
