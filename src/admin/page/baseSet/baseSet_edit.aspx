<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="baseSet_edit.aspx.cs" Inherits="syvitia.admin.page.baseSet.baseSet_edit" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>基础设置</title>
    <script type="text/javascript" src="/admin/js/admin.js"></script>
</head>
<body>
    <form id="baseSetForm" runat="server">
        <table class="form">
            <tr>
                <td>最低提现金额</td>
                <td><asp:TextBox ID="txtWithMinPrice" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>提现手续费</td>
                <td><asp:TextBox ID="txtWithServiceCharge" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>推荐高级渠道首单</td>
                <td><asp:TextBox ID="txtRecommendHighChannelFirst" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>推荐渠道首单</td>
                <td><asp:TextBox ID="txtRecommendChannelFirst" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>推荐渠道</td>
                <td><asp:TextBox ID="txtRecommendChannel" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>被推荐渠道或入驻</td>
                <td><asp:TextBox ID="txtToBeRecommendChannelOrEnter" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>推荐渠道佣金</td>
                <td><asp:TextBox ID="txtRecommendChannelCommission" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>推荐渠道复购佣金</td>
                <td><asp:TextBox ID="txtRecommendChannelCommissionRepeat" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>推荐公司首单</td>
                <td><asp:TextBox ID="txtRecommendOfficeFirst" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>推荐公司</td>
                <td><asp:TextBox ID="txtRecommendOffice" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>推荐公司复购</td>
                <td><asp:TextBox ID="txtRecommendOfficeRepeat" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>推荐商品</td>
                <td><asp:TextBox ID="txtRecommendGoods" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>图片</td>
                <td>
                    <div id="picPreview">
                        <asp:Repeater ID="rpPic" runat="server">
                            <ItemTemplate><img src="/upload/baseSet/<%# Eval("pic") %>" alt="" height="80" /></ItemTemplate>
                        </asp:Repeater>
                    </div>
                    <input type="file" id="picFile" accept="image/*" />
                    <asp:HiddenField ID="hfPic" runat="server" />
                </td>
            </tr>
            <tr>
                <td>每日验证码条数上限</td>
                <td><asp:TextBox ID="txtMaxCodeCount" runat="server"></asp:TextBox></td>
            </tr>
            <tr>
                <td>公告</td>
                <td><asp:TextBox ID="txtNotice" runat="server" TextMode="MultiLine" Rows="4" Columns="50"></asp:TextBox></td>
            </tr>
            <tr>
                <td></td>
                <td><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" /></td>
            </tr>
        </table>
    </form>
    <script type="text/javascript">
        new AdminUpload({ file: 'picFile', hidden: 'hfPic', preview: 'picPreview', dic: 'baseSet' });
    </script>
</body>
</html>
