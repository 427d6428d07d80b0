// Lanravia CMS 的替身（stand-in）：后台表格与表单的页面脚本
var webId = new URLSearchParams(location.search).get('webId');

function Alert(message, seconds, go) {
    document.getElementById('alert').textContent = message;
    if (go == 'back') {
        setTimeout(function () { history.back(); }, (seconds || 1) * 1000);
    }
}

function post(url, data, done) {
    fetch(url + (url.indexOf('?') < 0 ? '?' : '&') + 'webId=' + webId, { method: 'POST', body: new URLSearchParams(data) })
        .then(function (response) { return response.json(); }).then(done);
}

document.querySelectorAll('.grid').forEach(function (grid) {
    var search = grid.querySelector('.search'), tbody = grid.querySelector('tbody'), pager = grid.querySelector('.pager'), page = 1, total = 0, rp = 20;
    var heads = Array.from(grid.querySelectorAll('th[data-name]'));
    function fields(extra) {
        var data = new URLSearchParams(new FormData(search));
        for (var key in extra) data.set(key, extra[key]);
        return data;
    }
    function done(re) {
        Alert(re.showMessage);
        load();
    }
    function load() {
        post(grid.dataset.url, fields({ page: page, rp: rp }), function (re) {
            if (!re.success) return Alert(re.showMessage);
            var list = JSON.parse(re.content);
            total = list.total;
            tbody.innerHTML = '';
            list.rows.forEach(function (row) {
                var tr = tbody.insertRow();
                tr.insertCell().innerHTML = '<input type="checkbox" value="' + row.id + '">';
                heads.forEach(function (th) {
                    var value = row.cell[th.dataset.name], url = th.dataset.url, type = th.dataset.type, el;
                    if (type == 'Switch') {
                        el = document.createElement('input');
                        el.type = 'checkbox';
                        el.checked = value;
                        el.onchange = function () { post(url, fields({ id: row.id, status: el.checked }), done); };
                    } else if (type == 'post') {
                        el = document.createElement('button');
                        el.textContent = th.textContent;
                        el.onclick = function () { post(url, fields({ id: row.id, move: value }), done); };
                    } else if (type == 'Edit') {
                        el = document.createElement('a');
                        el.href = url.replace('{id}', value) + '&webId=' + webId;
                        el.textContent = th.textContent;
                    } else {
                        el = document.createTextNode(value);
                    }
                    tr.insertCell().appendChild(el);
                });
            });
            if (grid.dataset.pager == 'true') {
                pager.innerHTML = '<button>上一页</button> 第 ' + page + ' 页，共 ' + total + ' 条 <button>下一页</button>';
                pager.firstChild.onclick = function () { if (page > 1) { page--; load(); } };
                pager.lastChild.onclick = function () { if (page * rp < total) { page++; load(); } };
            }
        });
    }
    search.onsubmit = function (e) {
        e.preventDefault();
        page = 1;
        load();
    };
    grid.querySelector('thead input').onchange = function (e) {
        tbody.querySelectorAll('td:first-child input').forEach(function (box) { box.checked = e.target.checked; });
    };
    grid.querySelectorAll('.toolbar button').forEach(function (button) {
        button.onclick = function () {
            if (button.dataset.type == 'Url') {
                location = button.dataset.url + '?webId=' + webId;
            } else {
                var ids = Array.from(tbody.querySelectorAll('td:first-child input:checked')).map(function (box) { return box.value; });
                post(button.dataset.url, { id: ids.join(',') }, done);
            }
        };
    });
    load();
});

document.querySelectorAll('.form').forEach(function (form) {
    form.onsubmit = function (e) {
        e.preventDefault();
        post(form.dataset.url, new FormData(form), function (re) {
            Alert(re.showMessage, 1, re.success ? 'back' : '');
        });
    };
});
