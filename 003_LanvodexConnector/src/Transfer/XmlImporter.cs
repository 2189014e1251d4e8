/*
 * Applies a translated XML payload to a target-language item. It adds a new version, fills
 * translatable fields from the importItemXml pipeline, copies selected fields from the source
 * item, and moves the version into the source item's target workflow state. GetFieldValues runs
 * the pipeline on every call and returns the field-name-to-value map it produced. UpdateItem makes
 * all field edits inside one BeginEdit/EndEdit block, under the shell site with security disabled.
 * Workflow handling comes after EndEdit, so it acts on the saved version.
 */
using System;
using System.Collections.Generic;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Pipelines;
using Sitecore.SecurityModel;
using Sitecore.Sites;
using Sitecore.Diagnostics;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation;
using Lanvodex.Connector.Translation.Pipelines.ImportItemXml;
using Lanvodex.Connector.Translation.Profile;

namespace Lanvodex.Connector.Transfer
{
    public class XmlImporter : ITranslationDataImporter
    {
        private const string ImportItemXmlPipelineName = "importItemXml";

        /// <summary>
        /// Raw translated XML, passed to the pipeline on every GetFieldValues call.
        /// </summary>
        public readonly string content;
        private const string FinalRenderingsFieldName = "__Final Renderings";

        private readonly WorkflowHelper workflowHelper;
        private readonly Database database;

        public XmlImporter(string content)
        {
            this.content = content;

            this.workflowHelper = new WorkflowHelper();
            // CopyFieldsFromExistingItem looks up field definitions in this master database.
            this.database = Database.GetDatabase("master");
        }

        public Dictionary<string, string> GetFieldValues(string language)
        {
            // The pipeline gets the raw content and the language name and returns its results in
            // arg.Fields.
            var arg = new ImportItemXmlArgs() { Content = content, Language = language };

            CorePipeline.Run(ImportItemXmlPipelineName, arg);

            return arg.Fields;
        }

        public void UpdateItem(Item sourceItem, Item targetItem)
        {
            // sourceItem must also be non-null, since its profile, fields and paths are read
            // below.
            Assert.IsNotNull(targetItem, "Item that should be updated is null");

            using (new SiteContextSwitcher(Sitecore.Sites.SiteContextFactory.GetSiteContext("shell")))
            using (new SecurityDisabler())
            {
                var profileService = new ProfileService();
                TranslationProfile profile = profileService.GetProfile(sourceItem);

                // Without a profile, no version is added and the target item is left untouched.
                if (profile == null)
                {
                    LanvodexLogger.Log.Error($"XmlImporter: Failed to create new version of an item because profile was not found. Source itemPath=\"{sourceItem.Paths.FullPath}\", language=\"{sourceItem.Language.Name}\"");
                    return;
                }

                // Each import that gets this far adds a version rather than overwriting the latest
                // one. From here on, targetItem refers to that new version.
                targetItem = targetItem.Versions.AddVersion();

                if (targetItem == null)
                {
                    LanvodexLogger.Log.Error($"XmlImporter: Failed to create new version of an item because targetItem.Versions.AddVersion() returned null. Source itemPath=\"{sourceItem.Paths.FullPath}\"");
                    return;
                }
                targetItem.Editing.BeginEdit();

                // Pipeline values are written only to fields that exist on the target and are
                // marked ShouldBeTranslated. Other keys in the map are ignored.
                foreach (var pair in GetFieldValues(targetItem.Language.Name))
                {
                    if (targetItem.Fields[pair.Key] != null &&
                        targetItem.Fields[pair.Key].ShouldBeTranslated)
                    {
                        targetItem[pair.Key] = pair.Value;
                    }
                }

                // This runs after the pipeline values are written, so any field it copies from the
                // source overrides the translated value for that field.
                CopyFieldsFromExistingItem(sourceItem, targetItem, profile);

                //fix Final Renderings
                if (targetItem.Versions.Count == 1  && targetItem.Fields[FinalRenderingsFieldName] != null)
                {
                    targetItem[FinalRenderingsFieldName] = sourceItem[FinalRenderingsFieldName];
                }

                targetItem.Editing.EndEdit();

                using (new SiteContextSwitcher(Sitecore.Sites.SiteContextFactory.GetSiteContext("shell")))
                using (new SecurityDisabler())
                {
                    var workflow = this.workflowHelper.GetItemWorkflow(sourceItem);

                    // A missing workflow, or a missing state below, is logged at debug level and
                    // returns. The new version stays saved with its field values.
                    if (workflow == null)
                    {
                        LanvodexLogger.Log.Debug($"XmlImporter: Item workflow cannot be resolved. Target itemPath=\"{sourceItem.Paths.FullPath}\"");
                        return;
                    }

                    var workflowState = this.workflowHelper.GetTargetWorkflowState(sourceItem, workflow);

                    if (workflowState == null)
                    {
                        LanvodexLogger.Log.Debug($"XmlImporter: Item workflow state cannot be resolved. Target itemPath=\"{sourceItem.Paths.FullPath}\"");
                        return;
                    }

                    // Set new version workflow state for target item for proper placeholder and model replacement by Sitecore 
                    this.workflowHelper.MoveToStateAndExecuteActions(targetItem, workflowState);

                    LanvodexLogger.Log.Debug($"XmlImporter: Set workflowStep=\"{workflowState.DisplayName}\" for item itemPath=\"{targetItem.Paths.FullPath}\" ({targetItem.ID}), targetLanguage=\"{targetItem.Language.Name}\"");
                }
            }

        }

        /// <summary>
        /// Walks the source item's fields and copies each value to the same field ID on the target.
        /// A field is skipped when its option is the ignore value, its name starts with "__" or is
        /// blank, or it is not ShouldBeTranslated. A remaining field is copied when its type key is
        /// not in the profile's translatable types, or when its option is the copy value.
        /// </summary>
        private void CopyFieldsFromExistingItem(Item sourceItem, Item targetItem, TranslationProfile profile)
        {
            foreach (Field field in sourceItem.Fields)
            {
                if (field == null)
                {
                    LanvodexLogger.Log.Warn($"XmlImporter: Got null instead of field in itemPath=\"{sourceItem.Paths.FullPath}\", itemID=\"{sourceItem.ID}\"");
                    continue;
                }

                // The field's definition item carries its localization option setting.
                Item fieldDefinition = database.GetItem(field.ID);

                if (fieldDefinition == null)
                {
                    LanvodexLogger.Log.Warn($"XmlImporter: Cannot get field definition fieldID=\"{field.ID}\", itemPath=\"{sourceItem.Paths.FullPath}\", itemID=\"{sourceItem.ID}\"");
                    continue;
                }

                // An error on one field is logged and the loop moves on to the next field.
                try
                {
                    var localizationOption = fieldDefinition[ModuleConstants.LocalizationOptions.FieldName];

                    bool isTranslatable = profile.TranslatableFields.Contains(field.TypeKey);

                    if (localizationOption == ModuleConstants.LocalizationOptions.IgnoreValue) // Do not Localize
                    {
                        continue;
                    }

                    if (field.Name.StartsWith("__") || field.Name.Trim() == string.Empty)
                    {
                        continue;
                    }

                    if (!field.ShouldBeTranslated)
                    {
                        continue;
                    }

                    // Example: a field whose type key is missing from profile.TranslatableFields
                    // keeps the source value even though it passed the ShouldBeTranslated check. A
                    // field of a translatable type is copied only when its option is CopyValue.
                    if (!isTranslatable || localizationOption == ModuleConstants.LocalizationOptions.CopyValue) // Hide when translating
                    {
                        targetItem.Fields[field.ID].Value = field.Value;
                    }
                }
                catch (Exception ex)
                {
                    LanvodexLogger.Log.Error($"XmlImporter: Error copying field from source to target version fieldName=\"{field.Name}\", fieldID=\"{field.ID}\", itemPath=\"{sourceItem.Paths.FullPath}\" ({sourceItem.ID})", ex);
                }
            }
        }
    }
}
