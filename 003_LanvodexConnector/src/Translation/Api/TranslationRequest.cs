namespace Lanvodex.Connector.Translation.Api
{
    /// <summary>
    /// Request for traslation
    /// </summary>
    public class TranslationRequest
    {
        public string TranslateSubitems { get; set; }
        public string contact_name { get; set; }
    }
}
