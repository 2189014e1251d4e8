<%@ Page Language="C#" AutoEventWireup="true" Inherits="Lanvodex.Connector.Shell.TranslationStatus" %>
<!DOCTYPE html>
<html>
<head><title>Translation Status</title></head>
<body>
  <select id="languages" multiple="multiple"><asp:Literal ID="LanguageOptions" runat="server" /></select>
  <select id="submitters" multiple="multiple"><asp:Literal ID="Submitters" runat="server" /></select>
  <table id="items" data-source="Items.ashx"></table>
</body>
</html>
