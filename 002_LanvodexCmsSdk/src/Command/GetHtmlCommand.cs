/*
 * Command selected when a message's cmd is exactly "getHtml".
 */
namespace Lanvodex.Cms.Sdk.Command
{
    public class GetHtmlCommand : BaseCommand
    {
        public override string CommandName
        {
            get { return "getHtml"; }
        }
    }
}
