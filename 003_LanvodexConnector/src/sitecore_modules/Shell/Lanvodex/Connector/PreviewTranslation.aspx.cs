/*
 * A page that shows two item versions side by side so a translation can be compared. The lid/llang
 * and rid/rlang query values become preview-mode URLs on the current host, and each URL is placed
 * in an iframe. The right-hand language's display name fills TargetLanguage. Query values are
 * URL-encoded into the URLs, and the URLs are attribute-encoded into the markup.
 */
using System;
using System.Web;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.StringExtensions;
using Lanvodex.Api.Model;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation.Profile;

namespace Lanvodex.Connector.sitecore_modules.Shell.Lanvodex.Connector
{
  public partial class PreviewTranslation : System.Web.UI.Page
  {
    private const string FrameFormatString = "{0}/?sc_itemid={1}&sc_lang={2}&sc_mode=preview";

    protected void Page_Load(object sender, EventArgs e)
    {
      var leftUrl = FrameFormatString.FormatWith(Request.Url.GetLeftPart(UriPartial.Authority), HttpUtility.UrlEncode(Request["lid"]), HttpUtility.UrlEncode(Request["llang"]));
      var rightUrl = FrameFormatString.FormatWith(Request.Url.GetLeftPart(UriPartial.Authority), HttpUtility.UrlEncode(Request["rid"]), HttpUtility.UrlEncode(Request["rlang"]));
      Left.Text = "<iframe class=\"left\" style=\"width: 100%;\" src=\"{0}\"></iframe>".FormatWith(HttpUtility.HtmlAttributeEncode(leftUrl));
      Right.Text = "<iframe class=\"right\" style=\"width: 100%;\" src=\"{0}\"></iframe>".FormatWith(HttpUtility.HtmlAttributeEncode(rightUrl));
      TargetLanguage.Text = Language.Parse(Request["rlang"]).CultureInfo.DisplayName;
    }
  }
}
