<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="admin_list.aspx.cs" Inherits="syvitia.admin.page.admin.admin_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>管理员列表</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="filters">
            <span>管理员名称 <asp:TextBox ID="txtAdminName" runat="server"></asp:TextBox></span>
            <span>角色 <asp:DropDownList ID="ddlRoleId" runat="server"></asp:DropDownList></span>
            <button type="button" id="btnSearch">查询</button>
        </div>
        <div>
            <a href="admin_edit.aspx">添加</a>
            <button type="button" onclick="list.delRange()">批量删除</button>
            <a href="modify_password.aspx">修改密码</a>
        </div>
        <table id="dataTable" class="list"></table>
        <div id="pager"></div>
    </form>
    <script type="text/javascript">
        var list = new AdminList({
            url: '../ashx/admin/admin.ashx',
            params: { adminName: 'txtAdminName', roleId: 'ddlRoleId' },
            check: true,
            columns: [
                { field: 'id', title: '编号', sort: true },
                { field: 'adminName', title: '管理员名称', sort: true },
                { field: 'roleName', title: '角色' },
                {
                    title: '操作', render: function (r) {
                        return '<a href="admin_edit.aspx?editId=' + r.id + '">编辑</a> ' +
                            '<a href="javascript:void(0)" onclick="list.quickEdit(' + r.id + ',\'adminName\',\'管理员名称\')">改名</a> ' +
                            '<a href="javascript:void(0)" onclick="list.del(' + r.id + ')">删除</a>';
                    }
                }
            ]
        });
        list.bindSearch('btnSearch');
        list.load();
    </script>
</body>
</html>
