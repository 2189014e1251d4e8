/*
 * Sets a SmartThreadPool's thread limit from configuration, defaulting to 2 and clamping the
 * result. For example, a setting of 8 becomes 5, and 0 or -1 becomes 2.
 */
using Amib.Threading;
using Sitecore.Configuration;

namespace Lanvodex.Connector.Extensions
{
    public static class SmartThreadPoolExtensions
    {
        private const string MaxThreadsSetting = "SitecoreLocalization.MaxThreads";
        private const int DefaultThreads = 2;
        private const int MaxThreads = 5;

        public static void SetMaxThreads(this SmartThreadPool pool)
        {
            pool.MaxThreads = Sitecore.Configuration.Settings.GetIntSetting(MaxThreadsSetting, DefaultThreads);
            if (pool.MaxThreads > MaxThreads)
            {
                pool.MaxThreads = MaxThreads;
            }
            if(pool.MaxThreads <= 0)
            {
                pool.MaxThreads = DefaultThreads;
            }
        }
    }
}
