<%@ Page Language="C#" AutoEventWireup="true" Inherits="Lanvodex.Connector.Build.Package" %>
<!DOCTYPE html>
<html>
<body><form id="form1" runat="server">Packages built.</form></body>
</html>
