/*
 * Renders every audit trail message as a labelled HTML line in the Messages literal. It does this
 * on page load and again on each AuditTimer tick, so the update panel shows the current list.
 */
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Model;
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Lanvodex.Connector.sitecore_modules.Shell.Lanvodex.Connector
{
    public partial class Audit : Page
    {
        protected HtmlForm form1;
        protected ScriptManager AuditScriptManager;
        protected UpdatePanel AuditUpdatePanel;
        protected System.Web.UI.Timer AuditTimer;
        protected Literal Messages;

        protected void Page_Load(object sender, EventArgs e)
        {
            UpdateMessages();
        }

        private void UpdateMessages()
        {
            var sb = new StringBuilder();
            
            foreach (var message in AuditTrail.GetAllMessages())
            {
                // message.Label selects the label CSS class. Created is written in the sortable
                // "s" pattern, and the appended Z marks the text as UTC for the span with
                // data-localtime-format.
                sb.Append("<span data-localtime-format class=\"label localtime label-" + message.Label + "\">"
                    + message.Created.ToString("s") + "Z</span> " + message.Message + "<br>");
            }

            Messages.Text = sb.ToString();
        }

        protected void AuditTimer_Tick(object sender, EventArgs e)
        {
            UpdateMessages();
        }
    }
}
