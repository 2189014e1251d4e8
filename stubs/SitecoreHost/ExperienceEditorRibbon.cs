// Stand-in for the CMS's Experience Editor ribbon: renders the component controls of the panels that its chunk items name.
using System;
using System.Web;
using System.Web.UI;
using Sitecore.Configuration;
using Sitecore.ExperienceEditor.Speak.Ribbon;

namespace SitecoreHost
{
    public class ExperienceEditorRibbon : IHttpHandler
    {
        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/html";
            var output = new HtmlTextWriter(context.Response.Output);
            foreach (var chunk in Factory.GetDatabase("core").GetItem("/sitecore/content/Applications/Experience Editor/Ribbons/Chunks").Children)
            {
                foreach (var panel in chunk.Children)
                {
                    // Only CustomRibbonPanel types render here; Sitecore's ribbon also renders its
                    // chunks' buttons.
                    var control = (Activator.CreateInstance(Type.GetType(panel["Type"], true)) as CustomRibbonPanel)?.GetPanel(typeof(RibbonComponentControlBase)) as RibbonComponentControlBase;
                    control?.RenderControl(output);
                }
            }
        }
    }
}
