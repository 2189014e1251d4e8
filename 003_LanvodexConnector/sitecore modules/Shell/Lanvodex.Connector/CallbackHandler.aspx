<%@ Page Language="C#" AutoEventWireup="true" Inherits="Lanvodex.Connector.Shell.CallbackHandler" %>
