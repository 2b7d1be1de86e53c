<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="operLog_list.aspx.cs" Inherits="syvitia.admin.page.operLog.operLog_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>操作日志</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="filters">
            <span>页面 <asp:TextBox ID="txtpageName" runat="server"></asp:TextBox></span>
            <span>操作类型 <asp:DropDownList ID="ddlOperatorType" runat="server"></asp:DropDownList></span>
            <span>操作人 <asp:DropDownList ID="ddlOperator" runat="server"></asp:DropDownList></span>
            <span>日期 <input type="date" id="start" /> 至 <input type="date" id="end" /></span>
            <button type="button" id="btnSearch">查询</button>
        </div>
        <table id="dataTable" class="list"></table>
        <div id="pager"></div>
    </form>
    <script type="text/javascript">
        var list = new AdminList({
            url: '../ashx/operLog/operLog.ashx',
            params: { pageName: 'txtpageName', type: 'ddlOperatorType', operatorId: 'ddlOperator', start: 'start', end: 'end' },
            columns: [
                { field: 'id', title: '编号' },
                { field: 'adminName', title: '操作人' },
                { field: 'pageName', title: '页面名称' },
                { field: 'page', title: '页面' },
                { field: 'tableName', title: '表' },
                { field: 'operatorTypeName', title: '操作类型' },
                { field: 'operatorDateTime', title: '时间' },
                {
                    title: '操作', render: function (r) {
                        return '<a href="operLogDtl_list.aspx?operLogId=' + r.id + '">明细</a>';
                    }
                }
            ]
        });
        list.bindSearch('btnSearch');
        list.load();
    </script>
</body>
</html>
