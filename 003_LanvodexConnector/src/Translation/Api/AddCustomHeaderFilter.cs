using System.Net.Http;
using System.Web.Http.Filters;

namespace Lanvodex.Connector.Translation.Api
{
    using System.Net.Http;
    using System.Web.Http.Filters;

    /// <summary>
    /// Action filter for Post call
    /// </summary>
    public class AddCustomHeaderFilter : ActionFilterAttribute
    {
        /// <summary>
        /// Processes a request
        /// </summary>
        /// <param name="actionExecutedContext">Container instance</param>
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            actionExecutedContext.Response?.Headers.Add("Access-Control-Allow-Origin","*");
        }
    }
}
