<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="operLogDtl_list.aspx.cs" Inherits="syvitia.admin.page.operLog.operLogDtl_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>操作日志明细</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="filters">
            <span>日志编号 <input type="text" id="operLogId" size="6" /></span>
            <button type="button" id="btnSearch">查询</button>
            <a href="operLog_list.aspx">返回日志</a>
        </div>
        <table id="dataTable" class="list"></table>
        <div id="pager"></div>
    </form>
    <script type="text/javascript">
        document.getElementById('operLogId').value = AdminQuery('operLogId');
        var list = new AdminList({
            url: '../ashx/operLog/operLogDtl.ashx',
            params: { operLogId: 'operLogId' },
            columns: [
                { field: 'id', title: '编号' },
                { field: 'operLogId', title: '日志编号' },
                { field: 'oldJson', title: '修改前' },
                { field: 'newJson', title: '修改后' }
            ]
        });
        list.bindSearch('btnSearch');
        list.load();
    </script>
</body>
</html>
