// Stand-in for the host CMS's Experience Editor ribbon parts: a panel that names its content/experience editor forms, and the component control base.
using System;
using System.Web.UI;
using Sitecore.Collections;
using Sitecore.Data.Items;
using Sitecore.Mvc.Presentation;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Shell.Web.UI.WebControls;

namespace Sitecore.ExperienceEditor.Speak.Ribbon
{
    public abstract class CustomRibbonPanel : RibbonPanel
    {
        protected abstract SafeDictionary<Type, object> Panels { get; }

        public object GetPanel(Type type)
        {
            return this.Panels[type];
        }

        public override void Render(HtmlTextWriter output, Sitecore.Web.UI.WebControls.Ribbons.Ribbon ribbon, Item button, CommandContext context)
        {
            (this.GetPanel(typeof(RibbonPanel)) as RibbonPanel)?.Render(output, ribbon, button, context);
        }
    }

    public class RibbonComponentControlBase
    {
        public RibbonComponentControlBase()
        {
        }

        /// <summary>
        /// This stub ignores the resolver; the real control reads its rendering parameters through
        /// it.
        /// </summary>
        public RibbonComponentControlBase(RenderingParametersResolver parametersResolver)
        {
        }

        public string Class { get; set; }

        public CssStyleCollection Style { get; } = new AttributeCollection(new StateBag()).CssStyle;

        public string DataBind { get; set; }

        public bool HasNestedComponents { get; set; }

        public void RenderControl(HtmlTextWriter output)
        {
            this.Render(output);
        }

        protected virtual void Render(HtmlTextWriter output)
        {
        }

        protected void AddAttributes(HtmlTextWriter output)
        {
            output.AddAttribute("class", this.Class ?? string.Empty);
            output.AddAttribute("style", this.Style.Value ?? string.Empty);
            output.AddAttribute("data-bind", this.DataBind ?? string.Empty);
        }
    }
}
