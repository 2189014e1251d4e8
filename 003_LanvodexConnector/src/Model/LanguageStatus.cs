/*
 * Holds one target language's translation progress as percent complete and word count.
 */
namespace Lanvodex.Connector.Model
{
  public class LanguageStatus
  {
    public string TargetLanguage { get; set; }

    public int PercentComplete { get; set; }

    public int WordCount { get; set; }
  }
}
