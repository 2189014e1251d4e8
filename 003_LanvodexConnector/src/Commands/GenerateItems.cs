/*
 * Creates a bulk test tree in master under /sitecore/content/Home/Test from the sample item
 * template. The tree has one parent named with a random short ID, 20 children beneath it, and 50
 * grandchildren under each child, so 20 × 50 = 1000 leaf items plus 21 others. Each child and
 * grandchild gets the same title and text. Security is switched off for the whole creation, and
 * the command stops with an alert if the Test folder is missing.
 */
using System;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.SecurityModel;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Web.UI.Sheer;

namespace Lanvodex.Connector.Commands
{
    public class GenerateItems : Command
    {
        private const string TitleText = @"Who is Lanvodex? We’re so glad you asked!";
        private const string DescriptionText = @"It all started when the founders of Lanvodex realized that more and more businesses were going global. Big brands, small brands, boutiques, even technology startups, like us. But there was a problem. Most businesses were not going local — meaning they weren’t translating their customer experiences into the native language of each new market. But who could blame them?
At the time, going global was a slow, cumbersome process that often yielded a host of contextual inaccuracies. It was just too overwhelming. And that got us thinking.
What if the entire globalization process was made so simple that anyone could bring their product to market, anywhere in the world?
At Lanvodex, we’re on a mission to make the world’s digital content truly multilingual.";

        public override void Execute(CommandContext context)
        {
            var db = Factory.GetDatabase("master");
            var root = db.Items["/sitecore/content/Home/Test"];

            if (root == null)
            {
                SheerResponse.Alert("Item /sitecore/content/Home/Test not found. Please create it.");
                return;
            }
            var template = db.GetTemplate("sample/sample item");
            using (new SecurityDisabler())
            {
                // The parent's name carries a new short ID, so each run makes a separate parent
                // beside earlier ones.
                var parentItem = template.CreateItemFrom("1000 items " + new ID(Guid.NewGuid()).ToShortID(), root);

                // Each child and grandchild is named with a fresh GUID short ID, so names do not
                // repeat between runs.
                for (int i = 0; i < 20; i++)
                {
                    var itemInstance = template.CreateItemFrom(new ID(Guid.NewGuid()).ToShortID().ToString(), parentItem);
                    // Fields are written between BeginEdit and EndEdit because item field changes
                    // are saved only inside an edit block.
                    itemInstance.Editing.BeginEdit();
                    itemInstance.Fields["Title"].Value = TitleText;
                    itemInstance.Fields["Text"].Value = DescriptionText;
                    itemInstance.Editing.EndEdit();
                    for (int ii = 0; ii < 50; ii++)
                    {
                        var itemInstanceChild = template.CreateItemFrom(new ID(Guid.NewGuid()).ToShortID().ToString(), itemInstance);
                        itemInstanceChild.Editing.BeginEdit();
                        itemInstanceChild.Fields["Title"].Value = TitleText;
                        itemInstanceChild.Fields["Text"].Value = DescriptionText;
                        itemInstanceChild.Editing.EndEdit();
                    }
                }
            }
        }
    }
}
