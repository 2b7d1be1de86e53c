<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="menu_edit.aspx.cs" Inherits="syvitia.admin.page.menu.menu_edit" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>菜单编辑</title>
</head>
<body>
    <form id="menuForm" runat="server">
        <table class="form">
            <tr>
                <td>上级菜单</td>
                <td><asp:DropDownList ID="ddlParentSn" runat="server"></asp:DropDownList></td>
            </tr>
            <tr>
                <td>菜单名称</td>
                <td><asp:TextBox ID="txtMenuName" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>按钮</td>
                <td id="buttons">
                    <%= getCheckbox() %>
                    <input type="hidden" id="hidButton" runat="server" />
                </td>
            </tr>
            <tr>
                <td>地址</td>
                <td><asp:TextBox ID="txtMenuUrl" runat="server"></asp:TextBox>（如 admin/admin_list.aspx）</td>
            </tr>
            <tr>
                <td>排序</td>
                <td><asp:TextBox ID="txtSort" runat="server" Text="0"></asp:TextBox></td>
            </tr>
            <tr>
                <td></td>
                <td>
                    <asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" OnClientClick="return fillButtons();" />
                    <a href="menu_list.aspx">返回</a>
                </td>
            </tr>
        </table>
    </form>
    <script type="text/javascript">
        // 勾选的按钮 id 以逗号连接，写入 hidButton
        function fillButtons() {
            var ids = [];
            var boxes = document.getElementsByName('buttonId');
            for (var i = 0; i < boxes.length; i++) {
                if (boxes[i].checked) { ids.push(boxes[i].value); }
            }
            document.getElementById('hidButton').value = ids.join(',');
            return true;
        }
    </script>
</body>
</html>
