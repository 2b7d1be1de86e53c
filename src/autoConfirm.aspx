<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="autoConfirm.aspx.cs" Inherits="syvitia.autoConfirm" %>

<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>订单自动处理</title>
</head>
<body>
    <h3>订单自动处理</h3>
    <p>本页打开期间，每分钟执行一次：发货超过 7 天的订单自动确认收货；下单 30 分钟未付款的订单自动取消。</p>
    <div id="log"></div>
    <script type="text/javascript">
        (function () {
            var url = '/admin/page/ashx/auto/confirmReceipt.ashx';
            var acts = { autoConfirmReceipt: '自动确认收货', autoCancelOrder: '自动取消订单' };
            function write(text) {
                var log = document.getElementById('log');
                var p = document.createElement('div');
                p.appendChild(document.createTextNode(new Date().toLocaleString() + '  ' + text));
                log.insertBefore(p, log.firstChild);
                while (log.childNodes.length > 200) { log.removeChild(log.lastChild); }
            }
            function run(act) {
                var xhr = new XMLHttpRequest();
                xhr.open('POST', url, true);
                xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
                xhr.onreadystatechange = function () {
                    if (xhr.readyState === 4) {
                        var t = xhr.status !== 200 ? '出错（' + xhr.status + '）' : (/success/.test(xhr.responseText) ? '已处理订单' : '没有要处理的订单');
                        write(acts[act] + '：' + t);
                    }
                };
                xhr.send('act=' + act);
            }
            function runAll() {
                for (var act in acts) { run(act); }
            }
            runAll();
            window.setInterval(runAll, 60000);
        })();
    </script>
</body>
</html>
