<%@ WebHandler Language="C#" CodeBehind="pay.ashx.cs" Class="syvitia.admin.page.ashx.pay.pay" %>
