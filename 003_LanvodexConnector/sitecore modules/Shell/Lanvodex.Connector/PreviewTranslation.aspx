<%@ Page Language="C#" AutoEventWireup="true" Inherits="Lanvodex.Connector.sitecore_modules.Shell.Lanvodex.Connector.PreviewTranslation" %>
<!DOCTYPE html>
<html>
<head><title>Preview</title></head>
<body>
  <form id="form1" runat="server">
    <h1><asp:Literal ID="TargetLanguage" runat="server" /></h1>
    <asp:Literal ID="Left" runat="server" />
    <asp:Literal ID="Right" runat="server" />
  </form>
</body>
</html>
