<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="user_list.aspx.cs" Inherits="syvitia.admin.page.order.user_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>下单用户</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="filters">
            <span>用户编号 <input type="text" id="userId" /></span>
            <button type="button" id="btnSearch">查询</button>
            <a href="order_list.aspx">返回订单</a>
        </div>
        <table id="dataTable" class="list"></table>
        <div id="pager"></div>
    </form>
    <script type="text/javascript">
        document.getElementById('userId').value = AdminQuery('userId');
        var list = new AdminList({
            url: '../ashx/order/user.ashx',
            params: { userId: 'userId', state: { value: '' } },
            columns: [
                { field: 'id', title: '编号' },
                { field: 'nickName', title: '昵称' },
                { field: 'name', title: '姓名' },
                { field: 'phone', title: '手机' },
                { field: 'stateName', title: '状态' },
                { field: 'balance', title: '余额' },
                { field: 'insDateTime', title: '注册时间' }
            ]
        });
        list.bindSearch('btnSearch');
        list.load();
    </script>
</body>
</html>
