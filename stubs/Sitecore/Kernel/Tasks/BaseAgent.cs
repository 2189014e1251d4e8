// Stand-in for the host CMS's scheduled agent base; ConfigReader.Agents holds each configured agent with its method and interval.
namespace Sitecore.Tasks
{
    public abstract class BaseAgent
    {
    }
}
