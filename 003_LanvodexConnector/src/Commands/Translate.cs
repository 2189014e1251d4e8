/*
 * Opens the send-to-translation dialog as a Sheer client pipeline. Both Execute overloads pack the
 * item's ID, database name and language into the pipeline parameters and start Run; with no
 * selected item the parameters stay empty. Run opens the dialog at the content root when no
 * database is given. Otherwise it opens the dialog for the item and waits for a postback, so a
 * second pass of Run can reload that item in the editor.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Text;
using UIUtil = Sitecore.UIUtil;
using Sitecore.Web.UI.Sheer;

namespace Lanvodex.Connector.Commands
{
  public class Translate : Command
  {
    private const string SendToTranslationControl = "control:SendToTranslation";
    private const string ItemIdParameter = "itemID";
    private const string SourceLanguageParameter = "sourceLanguage";
    private const string ControlWidth = "450";
    private const string ControlHeight = "620";

    public override void Execute(CommandContext context)
    {
      Assert.ArgumentNotNull(context, "context");
      if (context.Items.Any())
      {
        Item item = context.Items.First();
        NameValueCollection parameters = new NameValueCollection();
        parameters["id"] = item.ID.ToString();
        parameters["databasename"] = item.Database.Name;
        parameters["language"] = item.Language.ToString();
        Sitecore.Context.ClientPage.Start(this, "Run", parameters);
      }
      else
      {
        NameValueCollection parameters = new NameValueCollection();
        Sitecore.Context.ClientPage.Start(this, "Run", parameters);
      }
    }

    /// <summary>
    /// Starts the same flow for a given item without needing a command context.
    /// </summary>
    public void Execute(Item item)
    {
      Assert.ArgumentNotNull(item, "item");
      NameValueCollection parameters = new NameValueCollection();
      parameters["id"] = item.ID.ToString();
      parameters["language"] = item.Language.ToString();
      parameters["databasename"] = item.Database.Name;
      Sitecore.Context.ClientPage.Start(this, "Run", parameters);
    }

    protected void Run(ClientPipelineArgs args)
    {
      Assert.ArgumentNotNull(args, "args");
      string databaseName = args.Parameters["databasename"];
      string itemId = args.Parameters["id"];
      string selectedLanguage = args.Parameters["language"];
      // An empty database name marks the no-selection case: the dialog opens at the root item and
      // no response is requested, so Run is not entered again.
      if (string.IsNullOrEmpty(databaseName))
      {
        UrlString urlString = new UrlString(UIUtil.GetUri(SendToTranslationControl));
        urlString[ItemIdParameter] = Sitecore.ItemIDs.RootID.ToString();

        if (!string.IsNullOrEmpty(selectedLanguage))
        {
          urlString[SourceLanguageParameter] = selectedLanguage;
        }

        SheerResponse.ShowModalDialog(urlString.ToString(), ControlWidth, ControlHeight, string.Empty, false);
      }
      else
      {
        Database database = Factory.GetDatabase(databaseName);
        Assert.IsNotNull(database, databaseName);
        Item item = database.Items[itemId, Language.Parse(selectedLanguage)];
        // On the second pass, after the dialog closes, the parameters are the same as on the
        // first, so the item is read again and reloaded in the editor in its language and version.
        if (args.IsPostBack)
        {
          Sitecore.Context.ClientPage.SendMessage(this, "item:load(id=" + item.ID + ",language=" + item.Language + ",version=" + item.Version + ")");
        }
        else
        {
          UrlString urlString = new UrlString(UIUtil.GetUri(SendToTranslationControl));
          urlString[ItemIdParameter] = item.ID.ToString();

          if (!string.IsNullOrEmpty(selectedLanguage))
          {
              urlString[SourceLanguageParameter] = selectedLanguage;
          }

          // Requesting a response here and calling WaitForPostBack is what makes Sheer re-enter
          // Run with IsPostBack set.
          SheerResponse.ShowModalDialog(urlString.ToString(), ControlWidth, ControlHeight, string.Empty, true);
          args.WaitForPostBack();
        }
      }
    }
  }
}
