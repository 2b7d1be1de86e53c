<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="role_edit.aspx.cs" Inherits="syvitia.admin.page.role.role_edit" %>
<%@ Import Namespace="System.Linq" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>角色编辑</title>
    <style type="text/css">
        .menu { margin: 6px 0 6px 0; }
        .sub { margin: 2px 0 2px 24px; }
        .btns { margin-left: 24px; color: #555; }
    </style>
</head>
<body>
    <form id="roleForm" runat="server">
        <table class="form">
            <tr>
                <td>角色名称</td>
                <td><asp:TextBox ID="txtRoleName" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>描述</td>
                <td><textarea id="txaDescription" runat="server" rows="3" cols="40"></textarea></td>
            </tr>
            <tr>
                <td>菜单与按钮权限</td>
                <td id="menuTree">
                <%
                    // 菜单（一级：parentSn 为空；二级：parentSn 为一级的 menuSn）与本角色已有的权限
                    int roleId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);
                    var menus = db.Sys_Menu.OrderBy(m => m.sort).ToList();
                    var perms = db.Sys_Permission.Where(p => p.roleId == roleId).ToList();
                    foreach (var parent in menus.Where(m => string.IsNullOrEmpty(m.parentSn)))
                    {
                        bool parentOn = perms.Any(p => p.menuSn == parent.menuSn);
                %>
                    <div class="menu">
                        <label><input type="checkbox" class="parentMenu" value="<%= HttpUtility.HtmlAttributeEncode(parent.menuSn) %>" <%= parentOn ? "checked=\"checked\"" : "" %> />
                            <b><%= HttpUtility.HtmlEncode(parent.menuName) %></b></label>
                <%
                        foreach (var sub in menus.Where(m => m.parentSn == parent.menuSn))
                        {
                            var perm = perms.FirstOrDefault(p => p.menuSn == sub.menuSn);
                            string[] had = perm == null || string.IsNullOrEmpty(perm.buttonIds) ? new string[0] : perm.buttonIds.Split(',');
                %>
                        <div class="sub" data-parent="<%= HttpUtility.HtmlAttributeEncode(parent.menuSn) %>">
                            <label><input type="checkbox" class="subMenu" value="<%= HttpUtility.HtmlAttributeEncode(sub.menuSn) %>" <%= perm != null ? "checked=\"checked\"" : "" %> />
                                <%= HttpUtility.HtmlEncode(sub.menuName) %></label>
                            <span class="btns">
                <%
                            foreach (string b in string.IsNullOrEmpty(sub.buttonIds) ? new string[0] : sub.buttonIds.Split(','))
                            {
                                int n;
                                string bName = int.TryParse(b, out n) ? Enum.GetName(typeof(Common.Define.Configure.OperatorType), n) : null;
                %>
                                <label><input type="checkbox" class="button" value="<%= HttpUtility.HtmlAttributeEncode(b) %>" <%= had.Contains(b) ? "checked=\"checked\"" : "" %> /><%= HttpUtility.HtmlEncode(bName ?? b) %></label>
                <%
                            }
                %>
                            </span>
                        </div>
                <%
                        }
                %>
                    </div>
                <%
                    }
                %>
                    <asp:HiddenField ID="hf" runat="server" />
                </td>
            </tr>
            <tr>
                <td></td>
                <td>
                    <asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" OnClientClick="return fillPermission();" />
                    <a href="role_list.aspx">返回</a>
                </td>
            </tr>
        </table>
    </form>
    <script type="text/javascript">
        // 勾选按钮即勾选其菜单；勾选一级菜单即选中全部子菜单
        (function () {
            var tree = document.getElementById('menuTree');
            tree.onclick = function (e) {
                var t = e.target || e.srcElement;
                if (t.tagName !== 'INPUT') { return; }
                var sub;
                if (t.className === 'button' && t.checked) {
                    sub = t.parentNode.parentNode.parentNode;
                    sub.querySelector('input.subMenu').checked = true;
                    sub.parentNode.querySelector('input.parentMenu').checked = true;
                }
                if (t.className === 'subMenu' && t.checked) {
                    t.parentNode.parentNode.parentNode.querySelector('input.parentMenu').checked = true;
                }
                if (t.className === 'parentMenu') {
                    var subs = t.parentNode.parentNode.querySelectorAll('input.subMenu, input.button');
                    for (var i = 0; i < subs.length; i++) { subs[i].checked = t.checked; }
                }
            };
        })();

        // 隐藏域 hf：[{ menuSn: 一级菜单, menuList: [{ menuSn: 二级菜单, buttonIds: "1,2" }] }]
        function fillPermission() {
            var list = [];
            var parents = document.querySelectorAll('#menuTree div.menu');
            for (var i = 0; i < parents.length; i++) {
                var p = parents[i].querySelector('input.parentMenu');
                if (!p.checked) { continue; }
                var item = { menuSn: p.value, menuList: [] };
                var subs = parents[i].querySelectorAll('div.sub');
                for (var j = 0; j < subs.length; j++) {
                    var s = subs[j].querySelector('input.subMenu');
                    if (!s.checked) { continue; }
                    var ids = [];
                    var bs = subs[j].querySelectorAll('input.button');
                    for (var k = 0; k < bs.length; k++) {
                        if (bs[k].checked) { ids.push(bs[k].value); }
                    }
                    item.menuList.push({ menuSn: s.value, buttonIds: ids.join(',') });
                }
                list.push(item);
            }
            document.getElementById('hf').value = JSON.stringify(list);
            return true;
        }
    </script>
</body>
</html>
