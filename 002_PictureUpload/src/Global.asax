<%@ Application Codebehind="Global.asax.cs" Inherits="PictureUpload.Global" Language="C#" %>
