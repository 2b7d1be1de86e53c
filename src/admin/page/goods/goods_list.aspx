<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="goods_list.aspx.cs" Inherits="syvitia.admin.page.goods.goods_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>商品列表</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="filters">
            <span>商品名称 <input type="text" id="title" /></span>
            <span>商品类型 <asp:DropDownList ID="ddlGoodsType" runat="server"></asp:DropDownList></span>
            <span>上架状态 <asp:DropDownList ID="ddlIsShelves" runat="server"></asp:DropDownList></span>
            <button type="button" id="btnSearch">查询</button>
        </div>
        <div>
            <a href="goods_edit.aspx">添加</a>
            <button type="button" onclick="list.delRange()">批量删除</button>
        </div>
        <table id="dataTable" class="list"></table>
        <div id="pager"></div>
    </form>
    <script type="text/javascript">
        var list = new AdminList({
            url: '../ashx/goods/goods.ashx',
            params: { title: 'title', goodsType: 'ddlGoodsType', isShelves: 'ddlIsShelves' },
            check: true,
            columns: [
                { field: 'id', title: '编号', sort: true },
                {
                    title: '图片', render: function (r) {
                        return r.firstPic ? '<img src="/upload/goods/' + AdminEsc(r.firstPic) + '" alt="" height="40" />' : '';
                    }
                },
                { field: 'title', title: '商品名称', sort: true },
                { field: 'goodsTypeName', title: '商品类型' },
                { field: 'saleTypeName', title: '销售类型' },
                { field: 'isShelvesName', title: '上架' },
                { field: 'sellPrice', title: '售价', sort: true },
                { field: 'originalPrice', title: '原价' },
                { field: 'num', title: '库存', sort: true },
                { field: 'postage', title: '邮费' },
                { field: 'sort', title: '排序', sort: true },
                {
                    title: '操作', render: function (r) {
                        return '<a href="goods_edit.aspx?editId=' + r.id + '">编辑</a> ' +
                            '<a href="javascript:void(0)" onclick="list.quickEdit(' + r.id + ',\'num\',\'库存\',[\'title\'])">改库存</a> ' +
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
