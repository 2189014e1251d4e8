/*
 * Builds HTML table cells for a translation ribbon, one language at a time, appending markup to a
 * caller-supplied StringBuilder. Each method writes at least one td, with its content chosen from
 * the queued items for that language. The cells hold a status icon with a completion percentage, a
 * download, lock or preview button that posts a lanvodex command through scForm.postEvent, or the
 * language icon and name. AjaxUpdateScript is a client script that then refreshes the percentage
 * cells in place from a status handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.StringExtensions;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation.Profile;
using Lanvodex.Connector.Transfer;
using Sitecore;
using Sitecore.Configuration;

namespace Lanvodex.Connector.Translation.Renderers {
    public static class StatusRenderer {
        /// <summary>
        /// Only cells with the lanvodexCompletion class and non-empty text are polled, so rows
        /// rendered with an empty percentage stay untouched. The random salt parameter makes each
        /// request URL unique, so the browser does not serve a cached answer. The reply's complete
        /// value replaces the cell text, followed by a percent sign.
        /// </summary>
        public const string AjaxUpdateScript = @"<script type=""text/javascript"">
        $$('.lanvodexCompletion').each(function(item) {
            var itemId = item.readAttribute('itemId');
            var targetLanguage = item.readAttribute('targetLanguage');
            if(item.innerHTML == '')
            {
                return;
            }

            new Ajax.Request('/sitecore%20modules/shell/Lanvodex.Connector/Status.ashx?itemId=' + itemId + '&targetLanguage=' + targetLanguage + '&salt=' + Math.random().toString(36), {
              method:'get',
              requestHeaders: {Accept: 'application/json'},
              onSuccess: function(transport){
                var json = transport.responseText.evalJSON(true);
                item.innerHTML = json.complete + '%';
              }
          });
        });
        </script>";

        public static void RenderStatus(Item item, StringBuilder stringBuilder, List<QueuedItem> queuedItems, string targetLanguage) {
            stringBuilder.Append("<td nowrap width=16>");
            var percent = string.Empty;
            // Media queued items are ignored. When only media items exist, the icon cell is empty
            // and the percentage cell is left blank, which the update script then skips.
            if (queuedItems.Any(x => !x.MediaContent)) {
                // The newest non-media row decides the status; for example, an older row at 40%
                // and a newer row at 0% show the waiting icon and "0%".
                var queuedItem = queuedItems.OrderByDescending(x => x.Created).First(x => !x.MediaContent);
                percent = queuedItem.PercentComplete + "%";
                var exporter = new XmlExporter(item);
                var profileService = new ProfileService();

                // A percentage of 0 shows the waiting icon, anything between 0 and
                // TranslationComplete shows the in-progress icon, and TranslationComplete or more
                // shows the finished icon. A negative value gets no icon but still shows its
                // number.
                if (queuedItem.PercentComplete == 0) {
                    stringBuilder.Append(@"<img src=""/sitecore modules/shell/Lanvodex.Connector/icons/empty.png"" class=""scRibbonToolbarSmallButtonIcon"" title=""{0}"" border=""0"">".FormatWith(Translate.Text("Item is waiting for translation")));
                } else if (queuedItem.PercentComplete > 0 && queuedItem.PercentComplete < ModuleConstants.TranslationComplete) {
                    stringBuilder.Append(@"<img src=""/sitecore modules/shell/Lanvodex.Connector/icons/average.png"" class=""scRibbonToolbarSmallButtonIcon"" title=""{0}"" border=""0"">".FormatWith(Translate.Text("Translation is in progress")));
                } else if (queuedItem.PercentComplete >= ModuleConstants.TranslationComplete) {
                    stringBuilder.Append(@"<img src=""/sitecore modules/shell/Lanvodex.Connector/icons/full.png"" class=""scRibbonToolbarSmallButtonIcon"" title=""{0}"" border=""0"">".FormatWith(Translate.Text("Item is translated")));
                }
            }

            
            stringBuilder.Append("</td>");
            // AjaxUpdateScript reads the itemId and targetLanguage attributes to build its status
            // request, so they must stay on this cell.
            stringBuilder.AppendFormat("<td nowrap width=16 class='lanvodexCompletion' itemId='{0}' targetLanguage='{1}'>", item.ID, targetLanguage);
            stringBuilder.Append(percent);
            stringBuilder.Append("</td>");
        }


        public static void RenderButton(Language language, StringBuilder stringBuilder, IEnumerable<QueuedItem> queuedItems) {
            stringBuilder.Append("<td nowrap width=16>");
            // With no queued items the cell is written empty, which keeps the table columns
            // aligned.
            if (queuedItems.Any()) {
                // If any row for the language is locked, the button is shown without an onclick,
                // so no download command can be posted.
                if (queuedItems.Any(x=>x.Locked)) {
                    stringBuilder.Append(@"<a href=""#"" class=""scRibbonToolbarSmallButton""><img src=""/sitecore modules/shell/Lanvodex.Connector/icons/download_locked.png"" class=""scRibbonToolbarSmallButtonIcon"" style=""margin-right: 0px;""style=""margin-right: 0px;"" title=""{1}"" border=""0""></a>"
                        .FormatWith(language.Name, Translate.Text("Cannot be downloaded because it is locked")));
                }
                else {
                    stringBuilder.Append(@"<a href=""#"" class=""scRibbonToolbarSmallButton"" onclick=""javascript:return scForm.postEvent(this,event,'lanvodex:download(language={0})')""><img src=""/sitecore modules/shell/Lanvodex.Connector/icons/download.png"" class=""scRibbonToolbarSmallButtonIcon"" style=""margin-right: 0px;""style=""margin-right: 0px;"" title=""{1}"" border=""0""></a>"
                        .FormatWith(language.Name, Translate.Text("Download translated item")));
                }
                
            }
            stringBuilder.Append("</td>");
        }
        public static void RenderLockButton(Language language, StringBuilder stringBuilder, IEnumerable<QueuedItem> queuedItems) {
            stringBuilder.Append("<td nowrap width=16>");
            if (queuedItems.Any()) {
                // The button toggles: any locked row offers unlock, otherwise lock is offered.
                // Each posts its command with the language name.
                if (queuedItems.Any(x => x.Locked)) {
                    stringBuilder.Append(@"<a href=""#"" class=""scRibbonToolbarSmallButton"" onclick=""javascript:return scForm.postEvent(this,event,'lanvodex:unlock(language={0})')""><img src=""/sitecore modules/shell/Lanvodex.Connector/icons/lock.png"" class=""scRibbonToolbarSmallButtonIcon"" style=""margin-right: 0px;height:16px"" title=""{1}"" border=""0""></a>"
                                                .FormatWith(language.Name, Translate.Text("Unlock translation for selected item")));
                } else {
                    stringBuilder.Append(@"<a href=""#"" class=""scRibbonToolbarSmallButton"" onclick=""javascript:return scForm.postEvent(this,event,'lanvodex:lock(language={0})')""><img src=""/sitecore modules/shell/Lanvodex.Connector/icons/lock_open.png"" class=""scRibbonToolbarSmallButtonIcon"" style=""margin-right: 0px;height:16px"" title=""{1}"" border=""0""></a>"
                                                .FormatWith(language.Name, Translate.Text("Lock translation for selected item")));
                }
            }
            stringBuilder.Append("</td>");
        }
        public static void RenderPreviewButton(Language language, StringBuilder stringBuilder, IEnumerable<QueuedItem> queuedItems) {
            stringBuilder.Append("<td nowrap width=16>");
            // Preview is offered whenever the language has queued rows, locked or not.
            if (queuedItems.Any()) {
                stringBuilder.Append(@"<a href=""#"" class=""scRibbonToolbarSmallButton"" onclick=""javascript:return scForm.postEvent(this,event,'lanvodex:preview(language={0})')""><img src=""/sitecore modules/shell/Lanvodex.Connector/icons/preview.png"" class=""scRibbonToolbarSmallButtonIcon"" style=""margin-right: 0px;""style=""margin-right: 0px;"" title=""{1}"" border=""0""></a>"
                    .FormatWith(language.Name, Translate.Text("Preview Translation")));

            }
            stringBuilder.Append("</td>");
        }

        public static void RenderTitle(Language language, StringBuilder stringBuilder, IEnumerable<QueuedItem> queuedItems) {
            stringBuilder.Append("<td nowrap width=16>");

            // The icon is looked up in the master database whichever database the item came from.
            var languageIcon = language.GetIcon(Factory.GetDatabase("master"));
            // Languages without queued rows get a faded icon at 30% opacity.
            if (queuedItems.Any()) {
                stringBuilder.Append(@"<img src=""{0}{1}"" style=""width:16px; height:16px;margin-right: 4px;"" class=""scRibbonToolbarSmallButtonIcon"" border=""0"">".FormatWith(ModuleConstants.IconUrlPrefix, languageIcon));
            } else {
                stringBuilder.Append(@"<img src=""{0}{1}"" style=""border-bottom: solid 3px transparent; opacity: 0.3;width:16px; height:16px;margin-right: 4px;"" class=""scRibbonToolbarSmallButtonIcon"" border=""0"">".FormatWith(ModuleConstants.IconUrlPrefix, languageIcon));
            }
            stringBuilder.Append("</td>");

            stringBuilder.Append("<td nowrap width=60>");
            // Spaces in the culture display name become non-breaking spaces, so the name never
            // wraps within its 60-pixel cell.
            stringBuilder.Append(@"<span class=""header"">{0}</span>".FormatWith(language.CultureInfo.DisplayName.Replace(" ", "&nbsp;") + "&nbsp;"));
            stringBuilder.Append("</td>");
        }
    }
}
