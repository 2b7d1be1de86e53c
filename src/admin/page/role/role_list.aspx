<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="role_list.aspx.cs" Inherits="syvitia.admin.page.role.role_list" %>
<%@ Import Namespace="System.Linq" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>角色权限</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="filters">
            <span>角色名称 <asp:TextBox ID="txtRoleName" runat="server"></asp:TextBox></span>
            <input type="submit" value="查询" />
        </div>
        <div><a href="role_edit.aspx">添加</a></div>
        <table id="dataTable" class="list">
            <thead>
                <tr><th>编号</th><th>角色名称</th><th>描述</th><th>操作</th></tr>
            </thead>
            <tbody>
            <%
                // 角色没有处理程序：列表在页面上直接查询
                string roleName = txtRoleName.Text.Trim();
                var roles = db.Sys_Role.Where(r => roleName == "" || r.roleName.Contains(roleName)).OrderBy(r => r.id).ToList();
                foreach (var role in roles)
                {
            %>
                <tr data-id="<%= role.id %>">
                    <td><%= role.id %></td>
                    <td><%= HttpUtility.HtmlEncode(role.roleName) %></td>
                    <td><%= HttpUtility.HtmlEncode(role.description) %></td>
                    <td><a href="role_edit.aspx?editId=<%= role.id %>">编辑</a></td>
                </tr>
            <%
                }
                if (roles.Count == 0)
                {
            %>
                <tr><td colspan="4">没有数据</td></tr>
            <%
                }
            %>
            </tbody>
        </table>
    </form>
</body>
</html>
