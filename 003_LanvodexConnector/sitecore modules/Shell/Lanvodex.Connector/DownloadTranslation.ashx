<%@ WebHandler Language="C#" Class="Lanvodex.Connector.sitecore_modules.Shell.Lanvodex.Connector.DownloadTranslation" %>
