<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="AjaxUploader.Demos.DefaultPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Uploader</h2>
    <gt:Uploader ID="Uploader1" runat="server" />

    <h2>UploadPersistedFile</h2>
    <gt:UploadPersistedFile ID="PersistedFile1" runat="server">
        <ValidateOption MaxSizeKB="1024" />
    </gt:UploadPersistedFile>

    <h2>UploadAttachments</h2>
    <gt:UploadAttachments ID="Attachments1" runat="server" />

    <h2>AjaxAttachments</h2>
    <au:AjaxAttachments ID="AjaxAttachments1" runat="server" />

    <p><asp:Button ID="SubmitButton" runat="server" Text="Submit" /></p>
</asp:Content>
