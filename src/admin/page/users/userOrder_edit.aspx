<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="userOrder_edit.aspx.cs" Inherits="syvitia.admin.page.users.userOrder_edit" %>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>订单详情</title>
</head>
<body>
    <form id="cardForm" runat="server">
        <table class="form">
            <tr>
                <td>订单号</td>
                <td><asp:TextBox ID="txtGoodsOrderNO" runat="server" ReadOnly="true"></asp:TextBox></td>
                <td>总价</td>
                <td><asp:TextBox ID="txtTotalPrice" runat="server" ReadOnly="true"></asp:TextBox></td>
            </tr>
            <tr>
                <td>商品</td>
                <td><asp:TextBox ID="txtTitle" runat="server" ReadOnly="true"></asp:TextBox></td>
                <td>数量</td>
                <td><asp:TextBox ID="txtGoodsNum" runat="server" ReadOnly="true"></asp:TextBox></td>
            </tr>
            <tr>
                <td>收货人</td>
                <td><asp:TextBox ID="txtName" runat="server" ReadOnly="true"></asp:TextBox></td>
                <td>订单状态</td>
                <td><asp:DropDownList ID="ddlOrderState" runat="server" Enabled="false"></asp:DropDownList></td>
            </tr>
            <tr>
                <td>电话</td>
                <td><asp:TextBox ID="txtPhone" runat="server" ReadOnly="true"></asp:TextBox></td>
                <td>订单类型</td>
                <td><asp:DropDownList ID="ddlOrderType" runat="server" Enabled="false"></asp:DropDownList></td>
            </tr>
            <tr>
                <td>支付方式</td>
                <td><asp:DropDownList ID="ddlPayPath" runat="server" Enabled="false"></asp:DropDownList></td>
                <td>邮费</td>
                <td><asp:TextBox ID="txtPostage" runat="server" ReadOnly="true"></asp:TextBox></td>
            </tr>
            <tr>
                <td>收货地址</td>
                <td colspan="3"><asp:TextBox ID="txtAddress" runat="server" ReadOnly="true" Columns="60"></asp:TextBox></td>
            </tr>
            <tr>
                <td>快递公司</td>
                <td><asp:TextBox ID="txtExpressCompany" runat="server" ReadOnly="true"></asp:TextBox></td>
                <td>下单时间</td>
                <td><asp:TextBox ID="txtInsDateTime" runat="server" ReadOnly="true"></asp:TextBox></td>
            </tr>
            <tr>
                <td>快递单号</td>
                <td><asp:TextBox ID="txtExpressNumber" runat="server" ReadOnly="true"></asp:TextBox></td>
                <td>签收时间</td>
                <td><asp:TextBox ID="txtSignDateTime" runat="server" ReadOnly="true"></asp:TextBox></td>
            </tr>
            <tr>
                <td>发货时间</td>
                <td><asp:TextBox ID="txtDeliverDateTime" runat="server" ReadOnly="true"></asp:TextBox></td>
                <td>支付时间</td>
                <td><asp:TextBox ID="txtPayDateTime" runat="server" ReadOnly="true"></asp:TextBox></td>
            </tr>
        </table>
        <p><a href="javascript:history.back()">返回</a></p>
    </form>
</body>
</html>
