/*
 * Issues random GUID tokens and keeps each one as an entry in the given HTTP context's cache.
 * Validate succeeds only while that entry exists, and Expire removes it early. The static short ID
 * is created once per process and is compared elsewhere against an impersonation query parameter.
 */
using Sitecore.Data;
using System;
using System.Web;

namespace Lanvodex.Connector.Remote.Content
{
    public class AccessTokenProvider
    {
        private const string TokenFormatString = "Lanvodex.Connector.AccessToken_{0}";

        public static ShortID ImpersonationToken = ShortID.NewId();

        private readonly HttpContextBase context;

        public AccessTokenProvider(HttpContextBase context)
        {
            this.context = context;
        }

        public string Generate(int timeout)
        {
            var accessToken = Guid.NewGuid().ToString();
            // There is no absolute expiry, only a sliding window of timeout minutes, so each cache
            // access renews the entry; NotRemovable keeps memory pressure from evicting it.
            this.context.Cache.Add(string.Format(TokenFormatString, accessToken), true, null, DateTime.MaxValue,
                TimeSpan.FromMinutes(timeout), System.Web.Caching.CacheItemPriority.NotRemovable, null);
            return accessToken;
        }

        public void Expire(string token)
        {
            this.context.Cache.Remove(string.Format(TokenFormatString, token));
        }

        public virtual bool Validate(string token)
        {
            return this.context.Cache.Get(string.Format(TokenFormatString, token)) != null;
        }
    }
}
