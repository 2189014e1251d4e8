/*
 * Command selected when a message's cmd is exactly "getResource".
 */
namespace Lanvodex.Cms.Sdk.Command
{
    public class GetResourceCommand : BaseCommand
    {
        public override string CommandName
        {
            get { return "getResource"; }
        }
    }
}
