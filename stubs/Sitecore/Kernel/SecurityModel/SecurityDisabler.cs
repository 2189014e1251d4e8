// Stand-in for the host CMS's SecurityModel: the stand-in has no item access rights, so disabling checks changes nothing.
using System;

namespace Sitecore.SecurityModel
{
    public class SecurityDisabler : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public enum SecurityCheck
    {
        Enable,
        Disable
    }
}
