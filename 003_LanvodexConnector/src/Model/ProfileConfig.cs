/*
 * Holds the raw settings of one translation profile and turns each set into a TranslationProfile
 * for the Configuration's list. AddProfiles converts one ProfileConfig at a time. If a conversion
 * throws, it logs the error and skips that profile, so one bad profile does not stop the others
 * from loading.
 */
using Lanvodex.Connector.Diagnostics;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace Lanvodex.Connector.Model
{
    public class Configuration
    {
        public readonly List<TranslationProfile> Profiles = new List<TranslationProfile>();

        protected void AddProfiles(ProfileConfig profileConfig)
        {
            try
            {
                Profiles.Add(new TranslationProfile(profileConfig));
            }
            catch (Exception e)
            {
                LanvodexLogger.Log.Error("Failed to read profile from config.", e);
            }
        }
    }

    public class ProfileConfig
    {
        // common configuration
        public string Name { get; set; }
        public string ApiUrl { get; set; }
        public string UserIdentifier { get; set; }
        public string TokenSecret { get; set; }

        // settings
        public bool AuthorizeJob { get; set; }
        public string ProjectId { get; set; }
        public string CallbackDomain { get; set; }
        public string RetrievalType { get; set; }
        public string SourceLanguage { get; set; }
        public string SourcePath { get; set; }
        public string MediaProjectId { get; set; }
        public List<string> SupportedFileFormats { get; set; }
        public List<string> TargetWorkflowStates { get; set; }
        public List<string> TranslatableFieldTypes { get; set; }

        //Sitecore Settings
        public LocalesConfig Locales { get; set; }

        /// <summary>
        /// The three lists start empty so callers can add entries without null checks; Locales
        /// stays null until it is assigned.
        /// </summary>
        public ProfileConfig()
        {
            SupportedFileFormats = new List<string>();
            TargetWorkflowStates = new List<string>();
            TranslatableFieldTypes = new List<string>();
        }
    }
}
