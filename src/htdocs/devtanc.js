// Calls the action name with params (an object, a query string or form data) and answers the
// content types that the actions give: a file name to download, no master, all devices deleted.
function act(name, params) {
  return fetch('../action/' + name, { method: 'POST', body: new URLSearchParams(params || '') })
    .then(function (r) {
      var type = r.headers.get('Content-Type') || '';
      return r.text().then(function (body) {
        if (type.indexOf('application/x-iosinspector-filename') === 0) {
          location.href = '../download?name=' + encodeURIComponent(body);
        } else if (type.indexOf('application/x-inspector-nomaster') === 0) {
          alert('マスター設定デバイスが登録されていません。');
        } else if (type.indexOf('application/x-inspector-deleteall-success') === 0) {
          alert('すべてのデバイス情報を削除しました。');
          location.reload();
        } else if (!r.ok) {
          alert('エラーが発生しました。(' + r.status + ')');
        }
      });
    });
}
