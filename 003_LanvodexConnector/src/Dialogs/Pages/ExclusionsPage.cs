/*
 * Renders the summary page's two checkbox lists for a translation request. There is one row per
 * item that TranslationFilter selects from the root item, and one row per distinct template among
 * those items. Every checkbox starts checked, so everything is included until the user unticks it.
 * Item rows are named with the "si_" prefix, which SendToTranslation.GetSelectedItems reads back
 * from the posted form. Both containers are refreshed at the end so the client shows the new rows.
 */
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Sitecore;
using Sitecore.Web.UI.HtmlControls;

namespace Lanvodex.Connector.Dialogs.Pages
{
    using Sitecore.Data.Items;

    public class ExclusionsPage
    {
        /// <summary>
        /// Posted form keys starting with this prefix are read back as selected item IDs by
        /// SendToTranslation, so both classes must keep the same value.
        /// </summary>
        private const string SelectedItemPrefix = "si_";
        private const string SelectedTemplatePrefix = "st_";
        private const string InputControlTag = "input";
        private const string BreakRowTag = "<br>";
        private const string FloatClearTag = "<div style='clear:both;'></div>";
        private const string LabelControlTag = "label";

        /// <summary>
        /// Appends rows without clearing either container first, so clearing is left to the caller.
        /// translateRelated is the posted related-items option and is passed straight through to
        /// TranslationFilter.
        /// </summary>
        public void Process(Item rootItem, Border exclusions, Border templates, bool translateSubitemsChecked,
          string translateRelated)
        {
            TranslationFilter filter = new TranslationFilter();
            var items = filter.GetItemsToTranslate(rootItem, translateSubitemsChecked, translateRelated);

            foreach (Item child in items)
            {
                var controlId = Sitecore.Web.UI.HtmlControls.Control.GetUniqueID(SelectedItemPrefix);
                var inputControl = new HtmlGenericControl(InputControlTag);
                exclusions.Controls.Add(inputControl);
                inputControl.ID = controlId;
                inputControl.Attributes["type"] = "checkbox";
                inputControl.Attributes["checked"] = "true";
                // Records the item's template ID on its checkbox next to the item ID in value; the
                // posted value is what GetSelectedItems collects.
                inputControl.Attributes["template"] = child.TemplateID.ToString();
                inputControl.Attributes["value"] = child.ID.ToString();
                inputControl.Attributes["name"] = controlId;
                inputControl.Attributes["style"] = "float: left; max-width: 5%;";

                var imageControl = new HtmlGenericControl("img");
                exclusions.Controls.Add(imageControl);
                imageControl.Attributes["src"] = Sitecore.Resources.Themes.MapTheme(child.Appearance.Icon);
                imageControl.Attributes["width"] = "16px";
                imageControl.Attributes["height"] = "16px";
                imageControl.Attributes["style"] = "float: left; margin-right: 5px;  max-width: 5%;";

                var labelControl = new HtmlGenericControl(LabelControlTag);
                exclusions.Controls.Add(labelControl);
                labelControl.Attributes["for"] = controlId;
                labelControl.Attributes["style"] = "float: left; max-width: 85%;";
                // Labels with the full content path so items with the same name in different
                // branches can be told apart; the for attribute makes clicking the text toggle the
                // checkbox.
                labelControl.InnerText = child.Paths.FullPath;

                // Clears the floats of the checkbox, icon and label so the next item starts on its
                // own line.
                exclusions.Controls.Add(new LiteralControl(FloatClearTag));
            }

            // One row per distinct template: items are grouped by template ID and the first item's
            // template stands for the group. For example, three items where two share template A
            // and one uses B give rows for A and B.
            foreach (var templateItem in items.GroupBy(x => x.TemplateID).Select(group => group.First().Template))
            {
                var controlId = Sitecore.Web.UI.HtmlControls.Control.GetUniqueID(SelectedTemplatePrefix);
                var inputControl = new HtmlGenericControl(InputControlTag);
                templates.Controls.Add(inputControl);
                inputControl.ID = controlId;
                inputControl.Attributes["type"] = "checkbox";
                inputControl.Attributes["checked"] = "true";
                inputControl.Attributes["value"] = templateItem.ID.ToString();
                inputControl.Attributes["name"] = controlId;

                var imageControl = new HtmlGenericControl("img");
                templates.Controls.Add(imageControl);
                imageControl.Attributes["src"] = Sitecore.Resources.Themes.MapTheme(templateItem.InnerItem.Appearance.Icon);
                imageControl.Attributes["width"] = "16px";
                imageControl.Attributes["height"] = "16px";

                var labelControl = new HtmlGenericControl(LabelControlTag);
                templates.Controls.Add(labelControl);
                labelControl.Attributes["for"] = controlId;
                labelControl.InnerText = templateItem.Name;
                labelControl.Attributes["style"] = "margin-left: 5px;";

                templates.Controls.Add(new System.Web.UI.LiteralControl(BreakRowTag));
            }

            // Both containers were changed on the server, so they are re-sent to the client to
            // replace what it shows.
            Context.ClientPage.ClientResponse.Refresh(exclusions);
            Context.ClientPage.ClientResponse.Refresh(templates);
        }
    }
}
