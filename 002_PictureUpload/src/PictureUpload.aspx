<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PictureUpload.aspx.cs" Inherits="PictureUpload.PictureUpload" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <meta name="viewport" content="width=device-width, initial-scale=1" />
    <title>送货单图片上传</title>
</head>
<body>
    <h3>送货单图片上传</h3>
    <p id="errorinfo" style="color: red"></p>
    <div id="order" style="display: none">
        <p>运单号：<span id="TrackNo"></span></p>
        <p>客户：<span id="CustomerName"></span></p>
        <p>发货日期：<span id="Delivery_Date"></span></p>
        <p>到货日期：<span id="Arrive_Date"></span></p>
        <p>数量：<span id="DP_Quantity_Sum"></span></p>
        <p>特殊要求：<span id="Special"></span></p>
        <p><input type="file" id="files" accept="image/*" multiple /></p>
        <p><button type="button" id="upload" onclick="upload()">上传</button></p>
        <p id="result"></p>
    </div>
    <script>
        function cookie(name) {
            var m = document.cookie.match(new RegExp('(?:^|; )' + name + '=([^;]*)'));
            return m ? decodeURIComponent(m[1].replace(/\+/g, ' ')) : '';
        }
        var order = null;
        if (cookie('errorinfo')) {
            document.getElementById('errorinfo').textContent = cookie('errorinfo');
        } else if (cookie('DPorderInfo')) {
            order = JSON.parse(cookie('DPorderInfo'))[0];
            if (!order) {
                document.getElementById('errorinfo').textContent = '未找到送货单！';
            } else {
                ['TrackNo', 'CustomerName', 'Delivery_Date', 'Arrive_Date', 'DP_Quantity_Sum', 'Special'].forEach(function (k) {
                    document.getElementById(k).textContent = order[k];
                });
                document.getElementById('order').style.display = '';
            }
        }
        function upload() {
            // scanUid goes with its cookie, which the handler reads through Request.Params.
            var data = new FormData();
            data.append('action', 'upload');
            data.append('TrackNo', order.TrackNo);
            data.append('Delivery_ID', order.Delivery_ID);
            var files = document.getElementById('files').files;
            for (var i = 0; i < files.length; i++) data.append('file' + i, files[i]);
            fetch('UploadHandler.ashx', { method: 'POST', body: data }).then(function (r) { return r.text(); }).then(function (text) {
                var res;
                try { res = JSON.parse(text); } catch (e) { res = { success: /"success":"true"/.test(text) ? 'true' : 'false', errorinfo: text }; }
                var result = document.getElementById('result');
                result.style.color = res.success === 'true' ? 'green' : 'red';
                result.textContent = res.success === 'true' ? '上传成功！' : res.errorinfo;
            });
        }
    </script>
</body>
</html>
