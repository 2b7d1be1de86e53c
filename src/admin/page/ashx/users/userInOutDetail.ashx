<%@ WebHandler Language="C#" CodeBehind="userInOutDetail.ashx.cs" Class="syvitia.admin.page.ashx.users.userInOutDetail" %>
