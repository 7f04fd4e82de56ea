<%@ Application Language="C#" %>
<script runat="server">
    // The namespace app's start runs the worker that refreshes its users' quota, changes and change logs.
    void Application_Start(object sender, EventArgs e)
    {
        new VelteZo.UserPollingWorker();
    }
</script>
