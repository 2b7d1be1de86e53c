<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="deliveryAddress_list.aspx.cs" Inherits="syvitia.admin.page.deliveryAddress.deliveryAddress_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>收货地址</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="filters">
            <span>用户编号 <input type="text" id="userId" size="6" /></span>
            <button type="button" id="btnSearch">查询</button>
        </div>
        <table id="dataTable" class="list"></table>
        <div id="pager"></div>
    </form>
    <script type="text/javascript">
        document.getElementById('userId').value = AdminQuery('userId');
        var list = new AdminList({
            url: '../ashx/deliveryAddress/deliveryAddress.ashx',
            params: { userId: 'userId' },
            columns: [
                { field: 'id', title: '编号' },
                { field: 'userId', title: '用户编号' },
                { field: 'name', title: '收货人' },
                { field: 'phone', title: '电话' },
                {
                    title: '地址', render: function (r) {
                        return AdminEsc((r.prov || '') + (r.city || '') + (r.area || '') + (r.address || ''));
                    }
                },
                { field: 'isDefaultName', title: '默认' }
            ]
        });
        list.bindSearch('btnSearch');
        list.load();
    </script>
</body>
</html>
