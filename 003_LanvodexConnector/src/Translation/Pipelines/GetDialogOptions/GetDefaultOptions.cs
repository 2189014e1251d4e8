/*
 * Fills the dialog option args from configuration settings. When a setting is absent, the defaults
 * are to show options, translate subitems and use "NoRelated" for related items.
 */
using Sitecore.Configuration;
using Sitecore.Data.Items;
using Lanvodex.Connector.Model;

namespace Lanvodex.Connector.Translation.Pipelines.GetDialogOptions
{
    public class GetDefaultOptions : IGetDialogOptionsProcessor
    {
        public void Process(DialogOptionsPipelineArgs args)
        {
            args.ShowOptions = Settings.GetBoolSetting("Lanvodex.Connector.Dialog.ShowOptions", true);
            args.TranslateSubitems = Settings.GetBoolSetting("Lanvodex.Connector.Dialog.TranslateSubitems", true);
            args.RelatedItemsOption = Settings.GetSetting("Lanvodex.Connector.Dialog.RelatedItemsOption", "NoRelated");
        }
    }
}
