/*
 * Caches FileStatus objects per queued item in the ASP.NET cache for a configurable number of
 * minutes. Reads honour CachingEnabled, but writes do not, so entries are stored even while reads
 * are switched off.
 */
using System;
using System.Web;
using System.Web.Caching;
using Sitecore.Configuration;
using Lanvodex.Api.Model;
using Lanvodex.Connector.Model;

namespace Lanvodex.Connector.Translation.Status
{
    public class StatusCache
    {
        private const string StatusCacheFormatString = "StatusCache_{0}_{1}";
        private const string CacheTimeoutSetting = "Lanvodex.Connector.StatusCacheTimeout";
        private const int DefaultCacheTimeout = 5;

        /// <summary>
        /// Falls back to HttpRuntime.Cache when there is no current request, such as on background
        /// threads.
        /// </summary>
        private Cache ContextCache
        {
            get
            {
                if (HttpContext.Current != null)
                {
                    return HttpContext.Current.Cache;
                }
                return HttpRuntime.Cache;
            }
        }

        public bool CachingEnabled { get; set; }

        /// <summary>
        /// Gets item from cache if available
        /// </summary>
        public FileStatus GetFromCache(QueuedItem item)
        {
            if (CachingEnabled)
            {
                // The key holds only ItemId and the MediaContent flag, so all languages of one
                // item share one entry; ItemId X with media false gives "StatusCache_X_False".
                var sitecoreCacheKey = string.Format(StatusCacheFormatString, item.ItemId, item.MediaContent);
                var cached = ContextCache.Get(sitecoreCacheKey);
                return cached as FileStatus;
            }

            return null;
        }

        public void AddToCache(FileStatus status, QueuedItem item)
        {
            var sitecoreCacheKey = string.Format(StatusCacheFormatString, item.ItemId, item.MediaContent);
            var cacheTimeout = Settings.GetIntSetting(CacheTimeoutSetting, DefaultCacheTimeout);
            // Cache.Add leaves an existing entry in place rather than replacing it. Expiry is
            // absolute: the setting's number of minutes from now, 5 when unset, with no sliding
            // renewal.
            ContextCache.Add(sitecoreCacheKey, status, null, DateTime.UtcNow.AddMinutes(cacheTimeout), Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
        }
    }
}
