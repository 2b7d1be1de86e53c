<%@ WebHandler Language="C#" CodeBehind="upload.ashx.cs" Class="syvitia.admin.page.ashx.common.upload" %>
