<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ResultNotifyPage.aspx.cs" Inherits="syvitia.wxPay.ResultNotifyPage" %>
<%-- 应答由 ResultNotify 写出（XML）；表单不输出任何内容 --%>
<form id="form1" runat="server" visible="false"></form>
