<%@ Page Language="C#" %>

<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>后台管理</title>
    <style type="text/css">
        body { margin: 0; font: 14px sans-serif; }
        #nav { position: absolute; left: 0; top: 0; bottom: 0; width: 180px; overflow: auto; background: #f4f4f4; padding: 8px; box-sizing: border-box; }
        #nav a { display: block; padding: 3px 0; }
        #nav h4 { margin: 10px 0 4px; }
        #main { position: absolute; left: 180px; top: 0; right: 0; bottom: 0; width: calc(100% - 180px); height: 100%; border: 0; }
    </style>
</head>
<body>
    <div id="nav">
        <a href="welcome.aspx" target="main">欢迎页</a>
        <h4>系统管理</h4>
        <a href="admin/admin_list.aspx" target="main">管理员</a>
        <a href="role/role_list.aspx" target="main">角色权限</a>
        <a href="menu/menu_list.aspx" target="main">菜单</a>
        <a href="operLog/operLog_list.aspx" target="main">操作日志</a>
        <a href="baseSet/baseSet_edit.aspx" target="main">基础设置</a>
        <a href="admin/modify_password.aspx" target="main">修改密码</a>
        <h4>商城管理</h4>
        <a href="banner/banner_list.aspx" target="main">轮播图</a>
        <a href="goods/goods_list.aspx" target="main">商品</a>
        <a href="order/order_list.aspx" target="main">订单</a>
        <h4>用户管理</h4>
        <a href="users/users_list.aspx" target="main">用户</a>
        <a href="userRela/userRela_list.aspx" target="main">推荐关系</a>
        <a href="inOutDetail/inOutDetail_list.aspx" target="main">收支明细</a>
        <a href="deliveryAddress/deliveryAddress_list.aspx" target="main">收货地址</a>
        <a href="with/with_list.aspx" target="main">提现</a>
        <h4>&nbsp;</h4>
        <a href="ashx/admin/admin.ashx?act=loginOut" id="loginOut">退出登录</a>
    </div>
    <iframe id="main" name="main" src="welcome.aspx"></iframe>
    <script type="text/javascript">
        // 退出：请求 admin.ashx?act=loginOut 清除会话，再回登录页
        document.getElementById('loginOut').onclick = function () {
            var xhr = new XMLHttpRequest();
            xhr.open('GET', this.href + '&_=' + new Date().getTime(), true);
            xhr.onreadystatechange = function () {
                if (xhr.readyState === 4) { window.location.href = 'login.aspx'; }
            };
            xhr.send(null);
            return false;
        };
    </script>
</body>
</html>
