<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="userRela_list.aspx.cs" Inherits="syvitia.admin.page.userRela.userRela_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>推荐关系</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="filters">
            <span>推荐人（用户编号） <input type="text" id="userId" size="6" /></span>
            <span>类型 <asp:DropDownList ID="ddlType" runat="server"></asp:DropDownList></span>
            <span>层级 <select id="level">
                <option value="0">--全部--</option>
                <% foreach (int lv in Enum.GetValues(typeof(Common.Define.Configure.level))) { %>
                <option value="<%= lv %>"><%= Enum.GetName(typeof(Common.Define.Configure.level), lv) %></option>
                <% } %>
            </select></span>
            <button type="button" id="btnSearch">查询</button>
            <a href="../users/users_list.aspx">用户列表</a>
        </div>
        <table id="dataTable" class="list"></table>
        <div id="pager"></div>
    </form>
    <script type="text/javascript">
        // 处理程序按 userId 查该用户（推荐人）推荐的人
        document.getElementById('userId').value = AdminQuery('userId');
        var list = new AdminList({
            url: '../ashx/userRela/userRela.ashx',
            params: { userId: 'userId', type: 'ddlType', level: 'level' },
            columns: [
                { field: 'openId', title: 'openId' },
                { field: 'nickName', title: '昵称' },
                { field: 'typeName', title: '类型' },
                { field: 'levelName', title: '层级' }
            ]
        });
        list.bindSearch('btnSearch');
        list.load();
    </script>
</body>
</html>
