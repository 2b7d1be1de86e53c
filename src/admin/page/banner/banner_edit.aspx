<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="banner_edit.aspx.cs" Inherits="syvitia.admin.page.banner.banner_edit" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>轮播图编辑</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="customerForm" runat="server">
        <table class="form">
            <tr>
                <td>类别</td>
                <td><asp:DropDownList ID="ddlType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlType_SelectedIndexChanged"></asp:DropDownList></td>
            </tr>
            <tr>
                <td>关联商品</td>
                <td><asp:DropDownList ID="ddlOid" runat="server"></asp:DropDownList></td>
            </tr>
            <tr>
                <td>标题</td>
                <td><asp:TextBox ID="txtTitle" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>排序</td>
                <td><asp:TextBox ID="txtSort" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>图片</td>
                <td>
                    <div id="picPreview">
                        <asp:Repeater ID="rpPic" runat="server">
                            <ItemTemplate><img src="/upload/banner/<%# Eval("pic") %>" alt="" height="80" /></ItemTemplate>
                        </asp:Repeater>
                    </div>
                    <input type="file" id="picFile" accept="image/*" />
                    <asp:HiddenField ID="hfPic" runat="server" />
                </td>
            </tr>
            <tr>
                <td></td>
                <td>
                    <asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" />
                    <a href="banner_list.aspx">返回</a>
                </td>
            </tr>
        </table>
    </form>
    <script type="text/javascript">
        new AdminUpload({ file: 'picFile', hidden: 'hfPic', preview: 'picPreview', dic: 'banner' });
    </script>
</body>
</html>
