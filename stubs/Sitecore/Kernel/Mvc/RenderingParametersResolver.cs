// Stand-in for the host CMS's MVC rendering parameters resolver, which the Experience Editor ribbon controls accept.
namespace Sitecore.Mvc.Presentation
{
    public class RenderingParametersResolver
    {
    }
}
