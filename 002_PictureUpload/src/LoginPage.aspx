<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="LoginPage.aspx.cs" Inherits="PictureUpload.LoginPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <meta name="viewport" content="width=device-width, initial-scale=1" />
    <title>登录</title>
</head>
<body>
    <form id="form1" runat="server">
        <h3>送货单图片上传 - 登录</h3>
        <p>用户名：<input type="text" id="userName" /></p>
        <p>密码：<input type="password" id="passWord" /></p>
        <p><button type="button" id="login" onclick="submitLogin()">登录</button></p>
        <p id="errorinfo" style="color: red"></p>
    </form>
    <script>
        function submitLogin() {
            var body = new URLSearchParams({ action: 'login', userName: document.getElementById('userName').value, passWord: document.getElementById('passWord').value });
            fetch('UploadHandler.ashx', { method: 'POST', body: body }).then(function (r) { return r.json(); }).then(function (res) {
                if (res.success === 'true') {
                    location.href = 'GuideDOID.aspx';
                } else {
                    document.getElementById('errorinfo').textContent = res.errorinfo;
                }
            });
        }
    </script>
</body>
</html>
