// Stand-in for the host CMS's httpRequestBegin pipeline arguments (processors read HttpContext.Current).
namespace Sitecore.Pipelines.HttpRequest
{
    public class HttpRequestArgs : PipelineArgs
    {
    }
}
