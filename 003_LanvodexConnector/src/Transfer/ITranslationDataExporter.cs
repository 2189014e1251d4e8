/*
 * Contract for producing exported translation content together with its file format and whether it
 * needs translating.
 */
namespace Lanvodex.Connector.Transfer
{
    public interface ITranslationDataExporter
    {
        string Export();

        bool ShouldBeTranslated { get; }

        string FileFormat { get; }
    }
}
