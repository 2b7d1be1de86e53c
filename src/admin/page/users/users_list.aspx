<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="users_list.aspx.cs" Inherits="syvitia.admin.page.users.users_list" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>用户列表</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div class="filters">
            <span>昵称 <asp:TextBox ID="txtNickName" runat="server"></asp:TextBox></span>
            <span>会员等级 <asp:DropDownList ID="ddlUserGrade" runat="server"></asp:DropDownList></span>
            <span>注册日期 <input type="date" id="start" /> 至 <input type="date" id="end" /></span>
            <button type="button" id="btnSearch">查询</button>
        </div>
        <table id="dataTable" class="list"></table>
        <div id="pager"></div>
    </form>
    <script type="text/javascript">
        var list = new AdminList({
            url: '../ashx/users/users.ashx',
            params: { nickName: 'txtNickName', userGrade: 'ddlUserGrade', start: 'start', end: 'end' },
            columns: [
                { field: 'id', title: '编号' },
                { field: 'nickName', title: '昵称' },
                { field: 'name', title: '姓名' },
                { field: 'phone', title: '手机' },
                {
                    title: '等级', render: function (r) {
                        var o = document.querySelector('#ddlUserGrade option[value="' + r.userGrade + '"]');
                        return AdminEsc(o && r.userGrade ? o.text : r.userGrade);
                    }
                },
                { field: 'stateName', title: '状态' },
                { field: 'balance', title: '余额' },
                { field: 'insDateTime', title: '注册时间' },
                {
                    title: '操作', render: function (r) {
                        return '<a href="users_edit.aspx?editId=' + r.id + '">查看</a> ' +
                            '<a href="userOrder_list.aspx?userId=' + r.id + '">订单</a> ' +
                            '<a href="userInOutDetail_list.aspx?userId=' + r.id + '">收支</a> ' +
                            '<a href="userRela_list.aspx?userId=' + r.id + '">推荐</a> ' +
                            '<a href="../deliveryAddress/deliveryAddress_list.aspx?userId=' + r.id + '">地址</a>';
                    }
                }
            ]
        });
        list.bindSearch('btnSearch');
        list.load();
    </script>
</body>
</html>
