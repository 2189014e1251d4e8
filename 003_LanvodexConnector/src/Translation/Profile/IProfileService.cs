/*
 * Contract for resolving translation profiles by item or by source path and language, and for
 * listing all profiles and all supported locales.
 */
using System.Collections.Generic;
using Sitecore.Data.Items;
using Lanvodex.Connector.Model;

namespace Lanvodex.Connector.Translation.Profile
{
    public interface IProfileService
    {
        TranslationProfile GetProfile(Item item);

        TranslationProfile GetProfile(string sourcePath, string language);

        IEnumerable<TranslationProfile> GetAllProfiles();

        IEnumerable<Locale> GetAllSupportedLocales();
    }
}
