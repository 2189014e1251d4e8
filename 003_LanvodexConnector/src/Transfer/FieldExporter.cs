/*
 * Decides whether a field takes part in translation export. The field must be flagged for
 * translation, must not be a system field starting with two underscores, and must have a
 * definition item in master. It must also not carry an excluding Localization options value, and
 * when a profile is given, its type must be listed in the profile.
 */
using Sitecore.Data;
using Sitecore.Data.Fields;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation;

namespace Lanvodex.Connector.Transfer
{
    public class FieldExporter
    {
        private readonly Database database;

        public FieldExporter()
        {
            database = Database.GetDatabase("master");
        }

        /// <summary>
        /// The cheap checks run before the database lookup. A field with no definition item in
        /// master is never translatable.
        /// </summary>
        public bool Translatable(Field field, TranslationProfile profile)
        {
            if (field.ShouldBeTranslated == false)
                return false;

            if (field.Name.StartsWith("__"))
                return false;

            var fieldItem = database.GetItem(field.ID);
            if (fieldItem == null)
                return false;

            return Translatable(field, fieldItem, profile);
        }

        /// <summary>
        /// Overload for callers that already hold the definition item. A null fieldItem skips the
        /// options check.
        /// </summary>
        public bool Translatable(Field field, global::Sitecore.Data.Items.Item fieldItem, TranslationProfile profile)
        {
            const string excludeFromExportOption = "{E9DE03D9-B3AD-449B-AC94-9F5D1FB55C30}";
            const string excludeFromExtractOption = "{624ED344-08A3-4D89-8537-0BA7B754D2A1}";

            var options = string.Empty;

            if (fieldItem != null)
                options = fieldItem[ModuleConstants.LocalizationOptions.FieldName];

            if (fieldItem != null)
            {
                if (options == excludeFromExportOption || options == excludeFromExtractOption)
                {
                    LanvodexLogger.Log.Debug(string.Format("Field \"{0}\" ({1}) will be excluded from translation (excluded in template).",
                                                            field.Name, field.ID));
                    return false;
                }
            }

            if (profile == null)
                return true;

            // Matches on TypeKey, so a profile that lists no types excludes every field.
            if ((profile.TranslatableFields.Contains(field.TypeKey) == false))
                return false;
            return true;
        }
    }
}
