<%@ WebHandler Language="C#" CodeBehind="UploadHandler.ashx.cs" Class="PictureUpload.UploadHandler" %>
