/*
 * Sitecore pipeline processor that, when run, maps the Web API route api/translation/{action}/{id}
 * to the Translation controller in the global ASP.NET route table.
 */
using System.Web.Http;
using Sitecore.Pipelines;

namespace Lanvodex.Connector.Translation.Api
{
    using System.Web.Routing;
    using System.Web.Http;
    using Sitecore.Pipelines;

    /// <summary>
    /// Register custom route in Sitecore
    /// </summary>
    public class RegisterCustomRoute
    {
        /// <summary>
        /// Process
        /// </summary>
        /// <param name="args">Argument</param>
        public virtual void Process(PipelineArgs args)
        {
            // The action name comes from the URL, so api/translation/Jobs reaches Jobs, and id may
            // be left out.
            RouteTable.Routes.MapHttpRoute(
                "Lanvodex.Connector.Translation",
                "api/translation/{action}/{id}",
                new { controller = "Translation", id = RouteParameter.Optional });
        }
    }
}
