<%@ Application Language="C#" Inherits="AjaxUploader.Demos.Global" %>
