<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GuideDOID.aspx.cs" Inherits="PictureUpload.GuideDOID" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <meta name="viewport" content="width=device-width, initial-scale=1" />
    <title>扫描送货单</title>
</head>
<body>
    <form id="form1" runat="server">
        <h3>请扫描送货单上的二维码</h3>
        <p>用手机扫描送货单上的二维码，打开送货单页面后上传签收照片。</p>
    </form>
</body>
</html>
