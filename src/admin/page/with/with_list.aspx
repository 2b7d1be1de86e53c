<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="with_list.aspx.cs" Inherits="syvitia.admin.page.with.with_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>提现列表</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="filters">
            <span>状态 <asp:DropDownList ID="ddlState" runat="server"></asp:DropDownList></span>
            <span>申请日期 <input type="date" id="start" /> 至 <input type="date" id="end" /></span>
            <button type="button" id="btnSearch">查询</button>
        </div>
        <table id="dataTable" class="list"></table>
        <div id="pager"></div>
    </form>
    <script type="text/javascript">
        var list = new AdminList({
            url: '../ashx/with/with.ashx',
            params: { state: 'ddlState', start: 'start', end: 'end' },
            columns: [
                { field: 'id', title: '编号' },
                { field: 'userId', title: '用户编号' },
                { field: 'name', title: '姓名' },
                { field: 'amt', title: '金额' },
                { field: 'withDateTime', title: '申请时间' },
                { field: 'stateName', title: '状态' },
                { field: 'checkDateTime', title: '审核时间' },
                { field: 'checkUserId', title: '审核人' },
                { field: 'remark', title: '备注' },
                {
                    title: '操作', render: function (r) {
                        if (r.state !== 10) { return ''; }
                        return '<a href="javascript:void(0)" onclick="list.act(\'success\',{id:' + r.id + '},\'确认提现成功（已打款）吗？\')">提现成功</a> ' +
                            '<a href="javascript:void(0)" onclick="list.act(\'finish\',{id:' + r.id + '},\'确认驳回该提现（退回余额）吗？\')">驳回</a>';
                    }
                }
            ]
        });
        list.bindSearch('btnSearch');
        list.load();
    </script>
</body>
</html>
