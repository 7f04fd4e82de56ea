<%@ Application Language="C#" %>
<script runat="server">
    // The localstor app's start opens the relay port for the Cloud Proxy hosts (018, RelayServer).
    void Application_Start(object sender, EventArgs e)
    {
        VelteZo.GladCloudNodeMgr.Start();
    }
</script>
