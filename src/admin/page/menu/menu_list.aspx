<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="menu_list.aspx.cs" Inherits="syvitia.admin.page.menu.menu_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>菜单列表</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="filters">
            <span>菜单名称 <asp:TextBox ID="txtMenuName" runat="server"></asp:TextBox></span>
            <button type="button" id="btnSearch">查询</button>
        </div>
        <div><a href="menu_edit.aspx">添加</a></div>
        <table id="dataTable" class="list"></table>
        <div id="pager"></div>
    </form>
    <script type="text/javascript">
        var list = new AdminList({
            url: '../ashx/menu/menu.ashx',
            params: { menuName: 'txtMenuName' },
            pageSize: 20,
            columns: [
                { field: 'id', title: '编号', sort: true },
                { field: 'menuName', title: '菜单名称', sort: true },
                { field: 'menuUrl', title: '地址', sort: true },
                { field: 'menuSn', title: '编码' },
                { field: 'parentSn', title: '上级编码' },
                { field: 'buttonNames', title: '按钮' },
                { field: 'sort', title: '排序', sort: true },
                {
                    title: '操作', render: function (r) {
                        return '<a href="menu_edit.aspx?editId=' + r.id + '">编辑</a> ' +
                            '<a href="javascript:void(0)" onclick="list.quickEdit(' + r.id + ',\'sort\',\'排序\')">改排序</a> ' +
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
