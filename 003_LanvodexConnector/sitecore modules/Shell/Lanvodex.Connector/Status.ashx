<%@ WebHandler Language="C#" Class="Lanvodex.Connector.Shell.Status" %>
