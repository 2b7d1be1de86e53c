/*
 * 后台公用脚本（纯 JavaScript，无框架）：
 *  - AdminList：列表页，向处理程序的 act=getList 取数据（{"total":N,"rows":[...]} 或数组），分页、排序、查询；
 *    列表行上的操作向处理程序提交其它 act（del、delRange、edit、success、finish、expressCompany ...）；
 *  - AdminUpload：图片经 ashx/common/upload.ashx 上传（act=upload / uploadm），文件名写入隐藏域。
 */
(function (window, document) {
    'use strict';

    function $(id) { return document.getElementById(id); }

    // 简单样式
    (function () {
        var st = document.createElement('style');
        st.appendChild(document.createTextNode(
            'body{font:14px sans-serif;margin:12px}table.list{border-collapse:collapse;margin:8px 0}' +
            'table.list th,table.list td{border:1px solid #ccc;padding:4px 8px}th.sortable{cursor:pointer}' +
            '.filters span{margin-right:10px;white-space:nowrap}table.form td{padding:4px}'));
        (document.head || document.documentElement).appendChild(st);
    })();

    function encode(data) {
        var parts = [];
        for (var k in data) {
            if (Object.prototype.hasOwnProperty.call(data, k)) {
                var v = data[k] === null || data[k] === undefined ? '' : data[k];
                parts.push(encodeURIComponent(k) + '=' + encodeURIComponent(v));
            }
        }
        return parts.join('&');
    }

    function request(method, url, data, done) {
        var xhr = new XMLHttpRequest();
        var body = null;
        if (method === 'GET') {
            url += (url.indexOf('?') < 0 ? '?' : '&') + encode(data) + '&_=' + new Date().getTime();
        } else {
            body = data instanceof FormData ? data : encode(data);
        }
        xhr.open(method, url, true);
        if (method !== 'GET' && !(data instanceof FormData)) {
            xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded; charset=UTF-8');
        }
        xhr.onreadystatechange = function () {
            if (xhr.readyState === 4) { done(xhr.status, xhr.responseText); }
        };
        xhr.send(body);
    }

    function parse(text) {
        try { return JSON.parse(text); } catch (e) { return null; }
    }

    function esc(v) {
        if (v === null || v === undefined) { return ''; }
        return String(v).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;');
    }

    /* 查询参数（地址栏） */
    function query(name) {
        var m = new RegExp('[?&]' + name + '=([^&#]*)').exec(window.location.search);
        return m ? decodeURIComponent(m[1].replace(/\+/g, ' ')) : '';
    }

    /*
     * 提交操作。处理程序答 {"statusCode":..,"info":..}（200 为成功），或 "success"/"error"。
     * done(ok, answer)：ok 为真表示成功。
     */
    function post(url, act, data, done) {
        data = data || {};
        data.act = act;
        request('POST', url, data, function (status, text) {
            var json = parse(text);
            var ok;
            var msg;
            if (json && typeof json === 'object' && json.statusCode !== undefined) {
                ok = json.statusCode === 200;
                msg = json.info;
            } else {
                ok = status === 200 && /^\s*success\s*$/i.test(text);
                msg = ok ? '操作成功' : '操作失败' + (text ? '：' + text : '');
            }
            if (done) { done(ok, json || text, msg); } else { window.alert(msg); }
        });
    }

    /*
     * 列表页。cfg：
     *  url      处理程序地址
     *  pageSize 每页行数（默认 10）
     *  params   { 参数名: 元素id 或 固定值对象 {value:..} }，getList 时都发送，未填为空串；
     *           下拉框选中 "0"（不限/全部）时发送空串
     *  check    显示复选框（批量删除）
     *  columns  [{field, title, sort:true, render:function(row){return html;}}]
     * 表格 id 为 dataTable，分页区 id 为 pager，主键字段为 id。
     */
    function AdminList(cfg) {
        this.cfg = cfg;
        this.url = cfg.url;
        this.pageNumber = 1;
        this.pageSize = cfg.pageSize || 10;
        this.sortName = '';
        this.sortOrder = '';
        this.total = 0;
        this.rows = [];
        this.key = 'id';
        this.table = $('dataTable');
        this.pager = $('pager');
    }

    AdminList.prototype.values = function () {
        var data = {};
        var ps = this.cfg.params || {};
        for (var name in ps) {
            if (!Object.prototype.hasOwnProperty.call(ps, name)) { continue; }
            var p = ps[name];
            var v = '';
            if (p && typeof p === 'object') {
                v = p.value;
            } else if ($(p)) {
                var el = $(p);
                v = el.value;
                if (el.tagName === 'SELECT' && v === '0') { v = ''; }
            }
            data[name] = v === null || v === undefined ? '' : v;
        }
        data.pageNumber = this.pageNumber;
        data.pageSize = this.pageSize;
        data.sortName = this.sortName;
        data.sortOrder = this.sortOrder;
        data.act = 'getList';
        return data;
    };

    AdminList.prototype.search = function () {
        this.pageNumber = 1;
        this.load();
        return false;
    };

    AdminList.prototype.load = function () {
        var self = this;
        request('GET', this.url, this.values(), function (status, text) {
            var json = parse(text);
            if (json === null) {
                self.rows = [];
                self.total = 0;
                self.render('加载失败' + (status !== 200 ? '（' + status + '）' : ''));
                return;
            }
            if (json instanceof Array) {
                // 处理程序答数组：偏移之后的所有行；只显示一页
                self.total = (self.pageNumber - 1) * self.pageSize + json.length;
                self.rows = json.slice(0, self.pageSize);
            } else {
                self.total = json.total || 0;
                self.rows = json.rows || [];
            }
            self.render();
        });
    };

    AdminList.prototype.row = function (id) {
        for (var i = 0; i < this.rows.length; i++) {
            if (String(this.rows[i][this.key]) === String(id)) { return this.rows[i]; }
        }
        return null;
    };

    AdminList.prototype.checkedIds = function () {
        var ids = [];
        var boxes = this.table.querySelectorAll('input.rowCheck');
        for (var i = 0; i < boxes.length; i++) {
            if (boxes[i].checked) { ids.push(boxes[i].value); }
        }
        return ids;
    };

    AdminList.prototype.render = function (message) {
        var self = this;
        var cols = this.cfg.columns;
        var html = '<thead><tr>';
        if (this.cfg.check) {
            html += '<th><input type="checkbox" class="allCheck" /></th>';
        }
        for (var c = 0; c < cols.length; c++) {
            var mark = '';
            if (cols[c].sort && this.sortName === cols[c].field) { mark = this.sortOrder === 'desc' ? ' ▼' : ' ▲'; }
            html += '<th' + (cols[c].sort ? ' class="sortable" data-field="' + esc(cols[c].field) + '"' : '') + '>' + esc(cols[c].title) + mark + '</th>';
        }
        html += '</tr></thead><tbody>';
        if (message || this.rows.length === 0) {
            html += '<tr><td colspan="' + (cols.length + (this.cfg.check ? 1 : 0)) + '">' + esc(message || '没有数据') + '</td></tr>';
        }
        for (var r = 0; r < this.rows.length; r++) {
            var row = this.rows[r];
            html += '<tr data-id="' + esc(row[this.key]) + '">';
            if (this.cfg.check) {
                html += '<td><input type="checkbox" class="rowCheck" value="' + esc(row[this.key]) + '" /></td>';
            }
            for (var k = 0; k < cols.length; k++) {
                html += '<td>' + (cols[k].render ? cols[k].render(row) : esc(row[cols[k].field])) + '</td>';
            }
            html += '</tr>';
        }
        html += '</tbody>';
        this.table.innerHTML = html;

        var all = this.table.querySelector('input.allCheck');
        if (all) {
            all.onclick = function () {
                var boxes = self.table.querySelectorAll('input.rowCheck');
                for (var i = 0; i < boxes.length; i++) { boxes[i].checked = all.checked; }
            };
        }
        var heads = this.table.querySelectorAll('th.sortable');
        for (var h = 0; h < heads.length; h++) {
            heads[h].onclick = function () {
                var f = this.getAttribute('data-field');
                self.sortOrder = self.sortName === f && self.sortOrder === 'asc' ? 'desc' : 'asc';
                self.sortName = f;
                self.load();
            };
        }

        if (this.pager) {
            var pages = Math.max(1, Math.ceil(this.total / this.pageSize));
            this.pager.innerHTML = '共 ' + this.total + ' 条，第 ' + this.pageNumber + ' / ' + pages + ' 页 ' +
                '<button type="button" data-go="first">首页</button> ' +
                '<button type="button" data-go="prev">上一页</button> ' +
                '<button type="button" data-go="next">下一页</button> ' +
                '<button type="button" data-go="last">末页</button>';
            var btns = this.pager.querySelectorAll('button');
            for (var b = 0; b < btns.length; b++) {
                btns[b].onclick = function () {
                    var go = this.getAttribute('data-go');
                    var n = self.pageNumber;
                    if (go === 'first') { n = 1; }
                    if (go === 'prev') { n = Math.max(1, n - 1); }
                    if (go === 'next') { n = Math.min(pages, n + 1); }
                    if (go === 'last') { n = pages; }
                    if (n !== self.pageNumber) { self.pageNumber = n; self.load(); }
                };
            }
        }
    };

    /* 单条操作：提交 act 与 data，成功后刷新 */
    AdminList.prototype.act = function (act, data, confirmText) {
        var self = this;
        if (confirmText && !window.confirm(confirmText)) { return; }
        post(this.url, act, data, function (ok, answer, msg) {
            window.alert(msg || (ok ? '操作成功' : '操作失败'));
            self.load();
        });
    };

    AdminList.prototype.del = function (id) {
        this.act('del', { id: id }, '确定删除这条记录吗？');
    };

    AdminList.prototype.delRange = function () {
        var ids = this.checkedIds();
        if (ids.length === 0) { window.alert('请先勾选要删除的记录'); return; }
        this.act('delRange', { data: ids.join(',') }, '确定删除选中的 ' + ids.length + ' 条记录吗？');
    };

    /* 快速修改：act=edit，带 id、必带字段（原值）与修改的字段 */
    AdminList.prototype.quickEdit = function (id, field, label, keep) {
        var row = this.row(id);
        if (!row) { return; }
        var v = window.prompt('修改' + label, row[field] === null || row[field] === undefined ? '' : row[field]);
        if (v === null) { return; }
        var data = { id: id };
        var ks = keep || [];
        for (var i = 0; i < ks.length; i++) { data[ks[i]] = row[ks[i]] === null || row[ks[i]] === undefined ? '' : row[ks[i]]; }
        data[field] = v;
        this.act('edit', data);
    };

    /* 发货：act=expressCompany，带 id、快递公司、快递单号 */
    AdminList.prototype.ship = function (id) {
        var row = this.row(id) || {};
        var company = window.prompt('快递公司', row.expressCompany || '');
        if (company === null) { return; }
        var number = window.prompt('快递单号', row.expressNumber || '');
        if (number === null) { return; }
        this.act('expressCompany', { id: id, expressCompany: company, expressNumber: number });
    };

    /* 绑定查询表单：回车或点按钮只查询，不回发 */
    AdminList.prototype.bindSearch = function (buttonId) {
        var self = this;
        if ($(buttonId)) { $(buttonId).onclick = function () { return self.search(); }; }
        var form = document.forms[0];
        if (form) { form.onsubmit = function () { self.search(); return false; }; }
    };

    /*
     * 图片上传。cfg：
     *  file   文件框 id；hidden 隐藏域 id；preview 预览区 id；dic 目录（upload/<dic>/）
     *  multi  多图，文件名以 "|" 连接；act 'upload' 或 'uploadm'（缩略图，maxWidth）
     */
    function AdminUpload(cfg) {
        var input = $(cfg.file);
        var hidden = $(cfg.hidden);
        var preview = $(cfg.preview);
        var base = '/upload/' + cfg.dic + '/';

        function names() {
            return hidden.value ? hidden.value.split('|') : [];
        }

        function show() {
            var html = '';
            var list = names();
            for (var i = 0; i < list.length; i++) {
                html += '<span class="pic"><img src="' + esc(base + list[i]) + '" alt="" height="80" /> ' +
                    '<a href="javascript:void(0)" data-i="' + i + '">移除</a></span> ';
            }
            preview.innerHTML = html;
            var links = preview.querySelectorAll('a');
            for (var k = 0; k < links.length; k++) {
                links[k].onclick = function () {
                    var l = names();
                    l.splice(parseInt(this.getAttribute('data-i'), 10), 1);
                    hidden.value = l.join('|');
                    show();
                };
            }
        }

        input.onchange = function () {
            if (!input.files || input.files.length === 0) { return; }
            var file = input.files[0];
            var fd = new FormData();
            fd.append('file', file);
            fd.append('name', file.name);
            var url = '/admin/page/ashx/common/upload.ashx?act=' + (cfg.act || 'upload') + '&dic=' + encodeURIComponent(cfg.dic);
            if (cfg.act === 'uploadm') { url += '&maxWidth=' + (cfg.maxWidth || 400); }
            request('POST', url, fd, function (status, text) {
                var json = parse(text);
                if (json && json.result === 'success') {
                    var l = cfg.multi ? names() : [];
                    l.push(json.id);
                    hidden.value = l.join('|');
                    show();
                } else {
                    window.alert('上传失败');
                }
                input.value = '';
            });
        };
        show();
    }

    window.AdminList = AdminList;
    window.AdminUpload = AdminUpload;
    window.AdminQuery = query;
    window.AdminEsc = esc;
})(window, document);
