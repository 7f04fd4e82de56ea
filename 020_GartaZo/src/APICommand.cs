namespace GartaZo
{
    /// <summary>
    /// One service command: its path under the endpoint's /ws/ folder, and whether it must go over
    /// HTTPS.
    /// </summary>
    public class APICommand
    {
        private string cmdPath;
        private bool isSecure;

        public string CmdPath { get { return this.cmdPath; } }
        public bool IsSecure { get { return this.isSecure; } }

        public APICommand(string cmdPath, bool isSecure)
        {
            this.cmdPath = cmdPath;
            this.isSecure = isSecure;
        }
    }
}
