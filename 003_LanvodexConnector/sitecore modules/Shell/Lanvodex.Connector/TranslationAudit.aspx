<%@ Page Language="C#" AutoEventWireup="true" Inherits="Lanvodex.Connector.sitecore_modules.Shell.Lanvodex.Connector.TranslationAudit" %>
<!DOCTYPE html>
<html>
<head><title>Translation Audit</title></head>
<body>
  <select id="profiles"><asp:Literal ID="Profiles" runat="server" /></select>
  <select id="languages" multiple="multiple"><asp:Literal ID="LanguageOptions" runat="server" /></select>
  <select id="eventTypes" multiple="multiple"><asp:Literal ID="EventTypes" runat="server" /></select>
  <table id="events" data-source="AuditApi.ashx"></table>
</body>
</html>
