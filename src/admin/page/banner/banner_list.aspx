<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="banner_list.aspx.cs" Inherits="syvitia.admin.page.banner.banner_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>轮播图列表</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="filters">
            <span>标题 <input type="text" id="title" /></span>
            <span>类别 <asp:DropDownList ID="ddlBannerType" runat="server"></asp:DropDownList></span>
            <button type="button" id="btnSearch">查询</button>
        </div>
        <div>
            <a href="banner_edit.aspx">添加</a>
            <button type="button" onclick="list.delRange()">批量删除</button>
        </div>
        <table id="dataTable" class="list"></table>
        <div id="pager"></div>
    </form>
    <script type="text/javascript">
        var list = new AdminList({
            url: '../ashx/banner/banner.ashx',
            params: { title: 'title', type: 'ddlBannerType' },
            check: true,
            columns: [
                { field: 'id', title: '编号', sort: true },
                {
                    title: '图片', render: function (r) {
                        return r.pic ? '<img src="/upload/banner/' + AdminEsc(r.pic) + '" alt="" height="40" />' : '';
                    }
                },
                { field: 'title', title: '标题', sort: true },
                { field: 'bannerType', title: '类别' },
                { field: 'goodName', title: '关联商品' },
                { field: 'sort', title: '排序', sort: true },
                {
                    title: '操作', render: function (r) {
                        return '<a href="banner_edit.aspx?editId=' + r.id + '">编辑</a> ' +
                            '<a href="javascript:void(0)" onclick="list.quickEdit(' + r.id + ',\'sort\',\'排序\',[\'title\'])">改排序</a> ' +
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
