<%@ Page Language="C#" Inherits="WelreTor.RefreshPage" EnableViewState="false" %>
<!DOCTYPE html>
<html>
<head><title>Refresh</title><meta http-equiv="refresh" content="300" /></head>
<body><form id="RefreshForm" runat="server"><span id="pageid"><%= m_PageId %></span></form></body>
</html>
