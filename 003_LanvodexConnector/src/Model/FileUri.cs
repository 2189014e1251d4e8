/*
 * Builds the file name for an item from its path, id, source language and format, keeping it
 * within 255 characters.
 */
namespace Lanvodex.Connector.Model
{
    public class FileUri
    {
        private const int MaxLength = 255;
        private const int NumberOfDots = 3;

        private readonly string itemPath;
        private readonly string itemId;
        private readonly string sourceLanguage;
        private readonly string fileFormat;

        public FileUri(string itemPath, string itemId, string sourceLanguage, string fileFormat)
        {
            this.itemPath = itemPath;
            this.itemId = itemId;
            this.sourceLanguage = sourceLanguage;
            this.fileFormat = fileFormat;
        }

        public override string ToString()
        {
            string result = string.Format(Translation.ModuleConstants.FileNamePattern, itemPath, itemId, sourceLanguage, fileFormat);
            
            if (result.Length > MaxLength)
            {
                // Longer names keep only their last 252 characters behind "..."; a 300-character
                // name keeps the characters from index 48 on (300 - 255 + 3), which gives exactly
                // 255 characters.
                result = string.Format("...{0}", result.Substring(result.Length - MaxLength + NumberOfDots));
            }
            
            return result;
        }
    }
}
