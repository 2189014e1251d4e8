<%@ Page Language="C#" AutoEventWireup="true" Inherits="Lanvodex.Connector.sitecore_modules.Shell.Lanvodex.Connector.Audit" %>
<!DOCTYPE html>
<html>
<head><title>Activity</title></head>
<body>
  <form id="form1" runat="server">
    <asp:ScriptManager ID="AuditScriptManager" runat="server" />
    <asp:Timer ID="AuditTimer" runat="server" Interval="5000" OnTick="AuditTimer_Tick" />
    <asp:UpdatePanel ID="AuditUpdatePanel" runat="server">
      <Triggers><asp:AsyncPostBackTrigger ControlID="AuditTimer" EventName="Tick" /></Triggers>
      <ContentTemplate><asp:Literal ID="Messages" runat="server" /></ContentTemplate>
    </asp:UpdatePanel>
  </form>
</body>
</html>
