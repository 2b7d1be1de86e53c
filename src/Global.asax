<%@ Application Codebehind="Global.asax.cs" Inherits="syvitia.WebApiApplication" Language="C#" %>
