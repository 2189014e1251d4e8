/*
 * Caches authentication strategy objects in the ASP.NET cache, keyed by user identifier and token
 * secret. It uses the current request's cache when an HTTP context exists and the application-wide
 * runtime cache otherwise. Reads return null unless CachingEnabled is set, but writes happen
 * whatever the flag holds.
 */
using System;
using System.Web;
using System.Web.Caching;
using Lanvodex.Api.Authentication;

namespace Lanvodex.Connector.Translation.Authentication {
    public class AuthenticationCache {
        private const string AuthenticationCacheFormatString = "AuthenticationCache_{0}_{1}";
        /// <summary>
        /// AddToCache treats this as minutes, so entries expire 600 minutes after they are added.
        /// </summary>
        private const int DefaultCacheTimeout = 600;
        
        private Cache ContextCache {
            get { return HttpContext.Current != null ? HttpContext.Current.Cache : HttpRuntime.Cache; }
        }

        public bool CachingEnabled { get; set; }

        public IAuthenticationStrategy GetFromCache(string userIdentifier, string tokenSecret) {
            if (CachingEnabled) {
                var key = string.Format(AuthenticationCacheFormatString, userIdentifier, tokenSecret);
                return ContextCache.Get(key) as IAuthenticationStrategy;
            }
            return null;
        }

        public void AddToCache(IAuthenticationStrategy auth, string userIdentifier, string tokenSecret) {
            var key = string.Format(AuthenticationCacheFormatString, userIdentifier, tokenSecret);
            var absoluteExpiration = DateTime.UtcNow.AddMinutes(DefaultCacheTimeout);
            // Cache.Add keeps an existing entry under the same key rather than replacing it, so a
            // second add for the same user and secret keeps the first strategy until it expires.
            ContextCache.Add(key, auth, null, absoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
        }
    }
}
