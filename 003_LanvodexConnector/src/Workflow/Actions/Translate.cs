/*
 * Runs as a Sitecore workflow action. When an item in its profile's source language reaches the
 * action, it reads the job name and target languages from the action's own item, keeps only
 * languages the profile has locales for, and looks the job up through the API. In the background
 * it then runs the QueueTranslation pipeline on a context for that item, followed by the
 * UploadTranslation pipeline with that context's queued items. The context is kept in
 * TranslationPipelineArgs, which ProcessQueue reads, so it must be set before the asynchronous
 * call starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Globalization;
using Sitecore.Pipelines;
using Sitecore.Workflows;
using Sitecore.Workflows.Simple;
using Lanvodex.Api;
using Lanvodex.Api.Job;
using Lanvodex.Api.Model;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation.Pipelines.ProcessQueue;
using Lanvodex.Connector.Translation.Pipelines.QueueTranslation;
using Lanvodex.Connector.Translation.Profile;

namespace Lanvodex.Connector.Workflow.Actions
{
    /// <summary>
    /// A Sitecore Workflow Action to translate content using Sitecore Workflow
    /// </summary>
    public class Translate
    {
        [UsedImplicitly]
        const string TranslationPipelineName = "QueueTranslation";
        [UsedImplicitly]
        const string UploadTranslationPipelineName = "UploadTranslation";
        [UsedImplicitly]
        const string LanguagesFieldName = "Languages";
        [UsedImplicitly]
        const string JobFieldName = "Job";
        /// <summary>
        /// Shared between Process and ProcessQueue, which runs on another thread.
        /// </summary>
        public QueueTranslationContext TranslationPipelineArgs { get; set; }

        [UsedImplicitly]
        public void Process(WorkflowPipelineArgs args)
        {
            Item item = args.DataItem;
            // ProcessorItem is the action item in the workflow; its Job and Languages fields
            // configure the action.
            Item configuration = args.ProcessorItem.InnerItem;
            TranslationProfile profile = (new ProfileService()).GetProfile(item);
            if (profile == null)
            {
                LanvodexLogger.Log.Info($"Workflow Action translation cancelled as there is no suitable profile: itemPath=\"{item.Paths.FullPath}\", itemID=\"{item.ID}\"");
                return;
            }
            // Compares language names, so an item that reaches the action in any other language is
            // skipped.
            if (profile.SourceLanguage != item.Language.Name)
            {
                LanvodexLogger.Log.Debug($"Workflow Action translation cancelled as the item language is not in the source language: itemPath=\"{item.Paths.FullPath}\", itemID=\"{item.ID}\"");
                return;
            }
            string jobName = configuration[JobFieldName];
            // Example: if Languages lists de-DE, fr-FR and ja-JP and the profile has locales only
            // for de-DE and fr-FR, ja-JP is dropped. An empty result is not rejected and still
            // goes on to be queued.
            List<Language> targetLanguages = ((MultilistField)configuration.Fields[LanguagesFieldName]).GetItems().Select(x => LanguageManager.GetLanguage(x.Name)).Where(l => profile.Locales.Any(y => y.Name == l.Name)).ToList();
            Language sourceLanguage = LanguageManager.GetLanguage(profile.SourceLanguage);
            string languagesString = string.Join(", ", targetLanguages.Select(p => p.CultureInfo.DisplayName).ToArray());
            // Only this one workflow item is queued, by ID, and the new empty list becomes the
            // context's QueuedItems.
            TranslationPipelineArgs = new QueueTranslationContext(new List<string> { item.ID.ToString() }, sourceLanguage, targetLanguages, new List<QueuedItem>());
            LanvodexLogger.Log.Info($"Workflow Action translation: submitting itemPath=\"{item.Paths.FullPath}\", itemID=\"{item.ID}\", sitecore locales=\"{languagesString}\", Profile=\"{profile.Name}\"");
            ProcessQueueDelegate asyncCall = new ProcessQueueDelegate(ProcessQueue);
            // Only the first job returned for the name is used.
            List<Job> jobs = new JobApiClient(profile.GetAuthClient(), profile.ProjectId).Get(jobName);
            if (!jobs.Any())
            {
                LanvodexLogger.Log.Debug($"Workflow Action translation cancelled as the job could not be found: itemPath=\"{item.Paths.FullPath}\", itemID=\"{item.ID}\", jobName\"{jobName}\"");
                return;
            }
            // BeginInvoke runs ProcessQueue on a thread-pool thread, so Process returns before the
            // pipelines finish, and the job is not authorized here. The callback calls EndInvoke,
            // which rethrows any exception from ProcessQueue so that it can be logged.
            asyncCall.BeginInvoke(profile, jobs.First(), /* authorizeJob */ false, result =>
            {
                try
                {
                    asyncCall.EndInvoke(result);
                }
                catch (Exception e)
                {
                    LanvodexLogger.Log.Error($"Workflow Action translation failed: itemPath=\"{item.Paths.FullPath}\", itemID=\"{item.ID}\"", e);
                }
            }, null);
        }


        private delegate void ProcessQueueDelegate(TranslationProfile profile, Job job, bool authorizeJob);
        [UsedImplicitly]
        protected void ProcessQueue(TranslationProfile profile, Job job, bool authorizeJob)
        {
            // The queue pipeline runs first; the upload context then takes its QueuedItems and
            // target language names from the same context.
            CorePipeline.Run(TranslationPipelineName, TranslationPipelineArgs);
            var uploadArgs = new ProcessQueueContext
            {
                QueuedItems = TranslationPipelineArgs.QueuedItems,
                Profile = profile,
                TranslationJobUid = job.translationJobUid,
                JobName = job.jobName,
                AuthorizeJob = authorizeJob,
                TargetLocales = TranslationPipelineArgs.TargetLanguages.Select(x => x.Name)
            };
            CorePipeline.Run(UploadTranslationPipelineName, uploadArgs);
        }
    }
}
