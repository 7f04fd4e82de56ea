/*
 * Starting a worker launches a thread that never ends and, every five minutes, refreshes user
 * quotas, pending changes and the change log in FileSysUserCache, in that order. Each call has its
 * own try block, so a failure in one still lets the next one run.
 */
namespace VelteZo
{
    using System;
    using System.Threading;

    public class UserPollingWorker
    {
        public UserPollingWorker()
        {
            ThreadStart ts = null;

            ts = new ThreadStart(ListenFunc);
             // A new Thread is a foreground thread by default, so this loop keeps the process
             // alive.
             new Thread(ts).Start();
        }

        public void ListenFunc()
        {
            int count = 0;

            while (true)
            {
                // The sleep comes first, so the first refresh happens five minutes after
                // construction.
                Thread.Sleep(1000 * 60 * 5);//each 5 minutes

                    try
                    {
                        FileSysUserCache.RefreshUserQuota();
                    }
                    catch (Exception)
                    {
                    }

                
                    try
                    {
                        FileSysUserCache.RefreshChanges();
                    }
                    catch (Exception)
                    {
                    }

                    count++;

                    if (count == 2)
                    {
                        count = 0;
                    }

                    try
                    {                        
                        FileSysUserCache.RefreshChangeLog();
                    }
                    catch (Exception)
                    {
                    }
            }
        }
    }
}
