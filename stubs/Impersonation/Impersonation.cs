// Windows logon stand-in (impersonation): stands in for logging on as the storage account of a file
// server share (LogonUser + WindowsIdentity.Impersonate), compiled into the `user` library as
// user.Impersonation. This host has no Windows logon: the process's own rights stay in force, and
// the account and password are not checked.
using System;

namespace user
{
    public class Impersonation : IDisposable
    {
        public Impersonation(string UserName, string Password, string Path)
        {
        }

        public void Dispose()
        {
        }
    }
}
