<%@ Application Language="C#" Inherits="SiteMonitor.Global" %>
