/*
 * Describes one file sent for translation together with the queued items it covers.
 */
namespace Lanvodex.Connector.Model
{
  using System.Collections.Generic;

  public class TranslationRequest
  {
    public string FileUri { get; set; }

    public string ItemId { get; set; }

    public string Path { get; set; }

    public string SourceLanguage { get; set; }

    public string SourceDatabase { get; set; }

    public bool MediaContent { get; set; }

    /// <summary>
    /// Queued items merged into this request.
    /// </summary>
    public List<QueuedItem> Submissions { get; set; }
  }
}
