// Stand-in for the host CMS's content editor ribbon control, handed to the panels it renders.
namespace Sitecore.Web.UI.WebControls.Ribbons
{
    public class Ribbon
    {
    }
}
