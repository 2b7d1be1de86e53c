<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="goods_edit.aspx.cs" Inherits="syvitia.admin.page.goods.goods_edit" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>商品编辑</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="customerForm" runat="server">
        <table class="form">
            <tr>
                <td>商品名称</td>
                <td><asp:TextBox ID="txtTitle" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>售价</td>
                <td><asp:TextBox ID="txtSellPrice" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>商品类型</td>
                <td><asp:DropDownList ID="ddlGoodsType" runat="server"></asp:DropDownList></td>
            </tr>
            <tr>
                <td>销售类型</td>
                <td><asp:DropDownList ID="ddlSaleType" runat="server"></asp:DropDownList></td>
            </tr>
            <tr>
                <td>上架状态</td>
                <td><asp:DropDownList ID="ddlIsShelves" runat="server"></asp:DropDownList></td>
            </tr>
            <tr>
                <td>原价</td>
                <td><asp:TextBox ID="txtOriginalPrice" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>库存</td>
                <td><asp:TextBox ID="txtNum" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>邮费</td>
                <td><asp:TextBox ID="txtPostage" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>排序</td>
                <td><asp:TextBox ID="txtSort" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>首图</td>
                <td>
                    <div id="picPreview">
                        <asp:Repeater ID="rpPic" runat="server">
                            <ItemTemplate><img src="/upload/goods/<%# Eval("firstPic") %>" alt="" height="80" /></ItemTemplate>
                        </asp:Repeater>
                    </div>
                    <input type="file" id="picFile" accept="image/*" />（上传后生成缩略图）
                    <asp:HiddenField ID="hfPic" runat="server" />
                </td>
            </tr>
            <tr>
                <td>详情图</td>
                <td>
                    <div id="picThreePreview">
                        <asp:Repeater ID="rpPicThree" runat="server">
                            <ItemTemplate><img src="/upload/goods/<%# Eval("picName") %>" alt="" height="80" /></ItemTemplate>
                        </asp:Repeater>
                    </div>
                    <input type="file" id="picThreeFile" accept="image/*" />（可多次上传）
                    <asp:HiddenField ID="hfPicThree" runat="server" />
                </td>
            </tr>
            <tr>
                <td></td>
                <td>
                    <asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" />
                    <a href="goods_list.aspx">返回</a>
                </td>
            </tr>
        </table>
    </form>
    <script type="text/javascript">
        // 首图：act=uploadm 生成等比缩略图（文件名 m 开头）；详情图：act=upload，多张以 "|" 连接
        new AdminUpload({ file: 'picFile', hidden: 'hfPic', preview: 'picPreview', dic: 'goods', act: 'uploadm', maxWidth: 400 });
        new AdminUpload({ file: 'picThreeFile', hidden: 'hfPicThree', preview: 'picThreePreview', dic: 'goods', multi: true });
    </script>
</body>
</html>
