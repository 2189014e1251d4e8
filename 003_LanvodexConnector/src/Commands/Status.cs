/*
 * Opens the shell application registered under the name Translation Status; the command context is
 * not used.
 */
using Sitecore.Shell.Framework.Commands;

namespace Lanvodex.Connector.Commands
{
    public class Status : Command
    {
        private const string TranslationStatusApplicationName = "Translation Status";

        public override void Execute(CommandContext context)
        {
            Sitecore.Shell.Framework.Windows.RunApplication(TranslationStatusApplicationName);
        }
    }
}
