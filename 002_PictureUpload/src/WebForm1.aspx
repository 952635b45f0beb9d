<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="WebForm1.aspx.cs" Inherits="PictureUpload.WebForm1" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>WebForm1</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Button ID="Hello" runat="server" Text="Hello" OnClick="Hello_Click" />
    </form>
</body>
</html>
