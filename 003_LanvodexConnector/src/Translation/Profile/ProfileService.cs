/*
 * Finds translation profiles for content items. Profiles come from the children of the profiles
 * container item in the chosen database, read afresh on each call, followed by profiles from the
 * module configuration. The configuration profiles are loaded once into a static list shared by
 * all instances. GetProfile picks the first profile whose source path is a prefix of the item path
 * and whose source language matches, and GetAllSupportedLocales gathers the locales of every
 * profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Lanvodex.Connector.Configuration;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Extensions;
using Lanvodex.Connector.Model;

namespace Lanvodex.Connector.Translation.Profile {
    public class ProfileService : IProfileService {
        /// <summary>
        /// Shared across instances and threads, so it is only touched inside a lock on itself.
        /// </summary>
        private static readonly List<TranslationProfile> configProfiles = new List<TranslationProfile>();
        private readonly Database database;

        public ProfileService() {
            database = Factory.GetDatabase("master");
        }

        public ProfileService(Database database) {
            this.database = database;
        }

        public virtual TranslationProfile GetProfile(Item item) {
            return GetProfile(item.Paths.FullPath, item.Language.Name);
        }

        public virtual TranslationProfile GetProfile(string sourcePath, string language) {
            var profiles = GetAllProfiles();
            foreach (var profile in profiles) {
                // Database profiles come first in the list, so they win over config profiles
                // covering the same path. The prefix test is plain string matching, so a profile
                // path "/sitecore/content/Home" also matches "/sitecore/content/Homepage".
                if (sourcePath.StartsWith(profile.SourcePath) && profile.SourceLanguage == language) {
                    // Side effect: the matched profile's project ID is stored on the thread
                    // context for later calls on this thread.
                    ThreadContext.ProjectId = profile.ProjectId;
                    return profile;
                }
            }
            return null;
        }

        public virtual IEnumerable<TranslationProfile> GetAllProfiles() {
            var all = new List<TranslationProfile>();

            var container = database.GetItem(ModuleConstants.ProfilesItemID);
            if (container == null) {
                // Without the container item, configuration profiles are not returned either.
                return all;
            }
            foreach (Item child in container.Children) {
                all.Add(new TranslationProfile(child));
            }

            lock (configProfiles) {
                // An empty static list means the config was never loaded or held no profiles, so
                // the config is read again on every call until it yields some.
                if (configProfiles.Any()) {
                    all.AddRange(configProfiles);
                } else {
                    try {
                        var conf = new ConfigurationRepository();
                        var configuration = conf.GetConfiguration();
                        if (configuration != null && configuration.Profiles != null && configuration.Profiles.Any()) {
                            LanvodexLogger.Log.Debug("Looking for additional configuration profiles in config files");
                            foreach (var configProfile in configuration.Profiles) {
                                LanvodexLogger.Log.Debug(string.Format("Loading Profile=\"{0}\"", configProfile.Name));
                                configProfiles.Add(configProfile);
                            }
                            all.AddRange(configProfiles);
                        }
                    } catch(Exception e) {
                        LanvodexLogger.Log.Error("Failed to read configuration profiles from config file", e);
                    }
                }
            }
            return all;
        }

        public IEnumerable<Locale> GetAllSupportedLocales() {
            var defined = new List<Locale>();
            var profiles = GetAllProfiles();
            foreach (var profile in profiles) {
                defined.AddRange(profile.Locales);
            }
            // Duplicates across profiles are kept; only the order changes.
            return defined.OrderBy(x => x.DisplayName);
        }
    }
}
