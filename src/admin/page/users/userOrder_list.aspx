<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="userOrder_list.aspx.cs" Inherits="syvitia.admin.page.users.userOrder_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>用户订单</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="filters">
            <input type="hidden" id="userId" />
            <span>商品名称 <asp:TextBox ID="txtTitle" runat="server"></asp:TextBox></span>
            <span>订单号 <asp:TextBox ID="txtGoodsOrderNO" runat="server"></asp:TextBox></span>
            <span>订单状态 <asp:DropDownList ID="ddlOrderState" runat="server"></asp:DropDownList></span>
            <span>订单类型 <asp:DropDownList ID="ddlOrderType" runat="server"></asp:DropDownList></span>
            <span>支付方式 <asp:DropDownList ID="ddlPayPath" runat="server"></asp:DropDownList></span>
            <span>下单日期 <input type="date" id="start" /> 至 <input type="date" id="end" /></span>
            <button type="button" id="btnSearch">查询</button>
            <a href="users_list.aspx">返回用户</a>
        </div>
        <table id="dataTable" class="list"></table>
        <div id="pager"></div>
    </form>
    <script type="text/javascript">
        document.getElementById('userId').value = AdminQuery('userId');
        var list = new AdminList({
            url: '../ashx/users/userOrder.ashx',
            params: {
                userId: 'userId', title: 'txtTitle', goodsOrderNO: 'txtGoodsOrderNO', orderState: 'ddlOrderState',
                orderType: 'ddlOrderType', payPath: 'ddlPayPath', start: 'start', end: 'end'
            },
            columns: [
                { field: 'id', title: '编号' },
                { field: 'goodsOrderNO', title: '订单号' },
                { field: 'title', title: '商品' },
                { field: 'goodsNum', title: '数量' },
                { field: 'totalPrice', title: '总价' },
                { field: 'orderStateName', title: '状态' },
                { field: 'orderTypeName', title: '类型' },
                { field: 'payPathName', title: '支付方式' },
                { field: 'insDateTime', title: '下单时间' },
                { field: 'expressCompany', title: '快递公司' },
                { field: 'expressNumber', title: '快递单号' },
                {
                    title: '操作', render: function (r) {
                        return '<a href="userOrder_edit.aspx?editId=' + r.id + '">查看</a> ' + (r.orderState !== 20 ? '' :
                            '<a href="javascript:void(0)" onclick="list.ship(' + r.id + ')">发货</a>');
                    }
                }
            ]
        });
        list.bindSearch('btnSearch');
        list.load();
    </script>
</body>
</html>
