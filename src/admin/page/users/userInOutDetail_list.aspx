<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="userInOutDetail_list.aspx.cs" Inherits="syvitia.admin.page.users.userInOutDetail_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>用户收支明细</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="filters">
            <input type="hidden" id="userId" />
            <span>交易类型 <asp:DropDownList ID="ddlTranType" runat="server"></asp:DropDownList></span>
            <span>支付方式 <asp:DropDownList ID="ddlPayPath" runat="server"></asp:DropDownList></span>
            <span>交易日期 <input type="date" id="start" /> 至 <input type="date" id="end" /></span>
            <button type="button" id="btnSearch">查询</button>
            <a href="users_list.aspx">返回用户</a>
        </div>
        <table id="dataTable" class="list"></table>
        <div id="pager"></div>
    </form>
    <script type="text/javascript">
        document.getElementById('userId').value = AdminQuery('userId');
        var list = new AdminList({
            url: '../ashx/users/userInOutDetail.ashx',
            params: { userId: 'userId', tranType: 'ddlTranType', payPath: 'ddlPayPath', start: 'start', end: 'end' },
            columns: [
                { field: 'id', title: '编号' },
                { field: 'payOrderNO', title: '流水号' },
                { field: 'amount', title: '金额' },
                { field: 'tranTypeName', title: '交易类型' },
                { field: 'payPathName', title: '支付方式' },
                { field: 'description', title: '说明' },
                { field: 'tranDateTime', title: '时间' }
            ]
        });
        list.bindSearch('btnSearch');
        list.load();
    </script>
</body>
</html>
