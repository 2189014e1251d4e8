/*
 * Drives a Sitecore wizard that sends a content item, and optionally its subitems and related
 * items, to translation through a Lanvodex job. ActivePageChanging validates input and prepares
 * each page before it is shown: it may skip the options page, loads the profile's existing jobs
 * and locale checkboxes for the summary page, and blocks the move to the status page until the job
 * fields are valid. ActivePageChanged then fills the exclusion lists. On the status page it also
 * creates or updates the job and hands the queue and upload pipelines to a background task. Tab 0
 * is the new-job tab and tab 1 the existing-job tab. The source item comes from the itemID and
 * sourceLanguage query string values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Lanvodex.Api.Job;
using Lanvodex.Api.Model;
using Lanvodex.Connector.Diagnostics;
using Lanvodex.Connector.Dialogs.Pages;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation;
using Lanvodex.Connector.Translation.Pipelines.ProcessQueue;
using Lanvodex.Connector.Translation.Pipelines.QueueTranslation;
using Lanvodex.Connector.Translation.Profile;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Globalization;
using Sitecore.Pipelines;
using Sitecore.Resources;
using Sitecore.Web;
using Sitecore.Web.UI.HtmlControls;
using Sitecore.Web.UI.Pages;
using Sitecore.Web.UI.Sheer;
using Context = Sitecore.Context;

namespace Lanvodex.Connector.Dialogs
{
    public class SendToTranslation : WizardForm
    {
        protected Border TargetLocales;
        protected Border ExistingTargetLocales;
        protected Border Exclusions;
        protected Border Templates;
        protected Tabstrip Tabs;
        protected Edit JobName;
        protected Memo JobDescription;
        protected Memo ExistingJobDescription;
        protected DateTimePicker ExistingJobDueDate;
        protected DateTimePicker JobDueDate;
        protected Checkbox TranslateSubitems;
        protected Combobox ExistingJobs;
        protected Checkbox AuthorizeJob;
        protected Checkbox AuthorizeExistingJob;
        protected Literal SummaryText;
        protected Groupbox PublishingPanel;
        protected Radiobutton NoRelated;
        protected Radiobutton LinkDBRelated;
        protected Radiobutton DSRelated;
        protected Radiobutton DSChildRelated;
        /// <summary>
        /// Set on the status page just before the background task starts; ProcessQueue reads its
        /// queued items and target languages after the QueueTranslation pipeline has run on it.
        /// </summary>
        private QueueTranslationContext TranslationPipelineArgs;

        private const string ItemIdParameter = "itemID";
        private const string SourceLanguageParameter = "sourceLanguage";
        /// <summary>
        /// Distinct prefixes keep the two tabs' checkboxes apart: a key beginning "etl_" never
        /// starts with "tl_", so GetTargetLanguages for one tab ignores the other tab's boxes.
        /// </summary>
        private const string TargetLanguagePrefix = "tl_";
        private const string ExistingTargetLanguagePrefix = "etl_";
        /// <summary>
        /// Must match ExclusionsPage's prefix for item checkboxes, since GetSelectedItems filters
        /// posted keys by it.
        /// </summary>
        private const string SelectedItemPrefix = "si_";
        private const string OptionsPageId = "OptionsPage";
        private const string SummaryPageId = "SummaryPage";
        private const string JobPageId = "JobPage";
        private const string InputControlTag = "input";
        private const string LabelControlTag = "label";
        private const string StatusPageId = "StatusPage";
        private const string TranslationPipelineName = "QueueTranslation";
        private const string UploadTranslationPipelineName = "UploadTranslation";
        private const string BreakRowTag = "<br>";
        private const string AwaitingAuthorizationStatus = "AWAITING_AUTHORIZATION";
        private const string InProgressStatus = "IN_PROGRESS";
        private const string CompletedStatus = "COMPLETED";
        private const string GetDialogOptionsPipelineName = "GetDialogOptions";

        /// <summary>
        /// Each profile locale gets a checkbox on both tabs; with no profile for the source item
        /// nothing is added.
        /// </summary>
        protected void BuildTargetLanguagesList()
        {
            var item = this.GetSourceItem();
            var profile = new ProfileService().GetProfile(item);
            if (profile == null)
            {
                return;
            }

            foreach (var locale in profile.Locales)
            {
                this.AddLocale(locale, this.TargetLocales, TargetLanguagePrefix);
                this.AddLocale(locale, this.ExistingTargetLocales, ExistingTargetLanguagePrefix);
            }
        }

        /// <summary>
        /// The generated ID starts with the prefix, which is how GetTargetLanguages and
        /// GetLanvodexTargetLocales later find the posted value, the locale's Sitecore name.
        /// </summary>
        private void AddLocale(Model.Locale locale, Border targetLocales, string targetLanguagePrefix)
        {
            var controlId = Sitecore.Web.UI.HtmlControls.Control.GetUniqueID(targetLanguagePrefix);
            var inputControl = new HtmlGenericControl(InputControlTag);
            targetLocales.Controls.Add(inputControl);
            inputControl.ID = controlId;
            inputControl.Attributes["type"] = "checkbox";
            inputControl.Attributes["value"] = locale.Name;

            var labelControl = new HtmlGenericControl(LabelControlTag);
            targetLocales.Controls.Add(labelControl);
            labelControl.Attributes["for"] = controlId;
            labelControl.InnerText = locale.DisplayName;

            targetLocales.Controls.Add(new System.Web.UI.LiteralControl(BreakRowTag));
        }

        protected override void ActivePageChanged(string page, string oldPage)
        {
            base.ActivePageChanged(page, oldPage);
            if (page == SummaryPageId)
            {
                this.ShowSummary();
                // Cleared so that returning to the summary page does not add the item rows a
                // second time.
                this.Exclusions.Controls.Clear();
                Context.ClientPage.ClientResponse.Refresh(this.Exclusions);
                // Uses the subitems checkbox and the related-items option posted from the options
                // page; if that page was skipped, TranslateSubitems was already set to false in
                // ActivePageChanging.
                new ExclusionsPage().Process(this.GetSourceItem(), this.Exclusions, this.Templates,
                    this.TranslateSubitems.Checked,
                    Context.ClientPage.ClientRequest.Form[ModuleConstants.RelatedItems.Key]);
            }

            if (page == StatusPageId)
            {
                var item = this.GetSourceItem();
                var profile = new ProfileService().GetProfile(item);
                if (profile == null)
                {
                    return;
                }
                // The job is created or updated synchronously here, before any items are queued,
                // so its UID is known when the upload context is built.
                var jobApiClient = new JobApiClient(profile.GetAuthClient(), profile.ProjectId);
                var job = this.CreateOrUpdateTranslationJob(jobApiClient, profile);

                var targetLanguages = GetTargetLanguages(this.Tabs.Active == 0 ? TargetLanguagePrefix : ExistingTargetLanguagePrefix);

                // Back is disabled because the job has already been created or updated at this
                // point.
                this.BackButton.Disabled = true;
                // Only the authorize checkbox of the active tab counts.
                bool authorize = ((this.Tabs.Active == 0 && this.AuthorizeJob.Checked) || (this.Tabs.Active == 1 && this.AuthorizeExistingJob.Checked));
                // The selected item IDs, source language and picked languages are captured now,
                // from the current request's form, because ProcessQueue runs on another thread and
                // reads only this context.
                this.TranslationPipelineArgs = new QueueTranslationContext(this.GetSelectedItems(), item.Language, targetLanguages, new List<Lanvodex.Connector.Model.QueuedItem>());

                LanvodexLogger.Log.Debug(
                    string.Format(
                        "Bulk Translation: submitting itemPath=\"{0}\", itemID=\"{1}\", Profile=\"{2}\", sourceLocale=\"{3}\", sitecore locales=\"{4}\"",
                        item.Paths.FullPath, item.ID,
                        profile.Name, item.Language.Name,
                        string.Join(", ", targetLanguages.Select(x => x.Name))));


                // Runs without waiting, so the dialog returns at once. A failure shows only as a
                // logged error through the OnlyOnFaulted continuation, never in the dialog.
                Task.Run(() => ProcessQueue(profile, job, authorize)).ContinueWith(
                    task => LanvodexLogger.Log.Error("Bulk Translation: submitting failed", task.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Tab 0 builds a new job from the name, description, due date and the profile's Lanvodex
        /// locale codes for the ticked languages. Tab 1 updates the chosen existing job's
        /// description and due date, keeping its name, and sends no target locales. Unparsable due
        /// dates fall back to seven days from now and are sent as UTC in ISO 8601 round-trip
        /// format.
        /// </summary>
        private Job CreateOrUpdateTranslationJob(JobApiClient jobApiClient, TranslationProfile profile)
        {

            string jobId;
            var localePrefix = this.Tabs.Active == 0 ? TargetLanguagePrefix : ExistingTargetLanguagePrefix;
            if (this.Tabs.Active == 0)
            {
                var createJob = new CreateJob
                {
                    jobName = this.JobName.Value,
                    description = this.JobDescription.Value,
                    dueDate =
                        DateUtil.ParseDateTime(this.JobDueDate.Value, DateTime.Now.AddDays(7)).ToUniversalTime()
                            .ToString("o"),
                    targetLocaleIds = GetLanvodexTargetLocales(profile, localePrefix)
                };
                var createdJob = jobApiClient.Create(createJob);
                LanvodexLogger.Log.Info($"Job created: jobName=\"{createJob.jobName}\", jobUid={createdJob.translationJobUid}");
                return createdJob;
            }

            // List values are "uid|name", as built on the summary page; the UID is the part before
            // the first bar.
            jobId = this.ExistingJobs.SelectedItem.Value.Split('|')[0];

            // Splitting into at most two parts keeps bars inside the name, e.g. "abc|Site|FR"
            // gives ID "abc" and name "Site|FR".
            var updateJob = new UpdateJob
            {
                jobName = this.ExistingJobs.SelectedItem.Value.Split(new[] { '|' }, 2)[1],
                description = this.ExistingJobDescription.Value,
                dueDate =
                    DateUtil.ParseDateTime(this.ExistingJobDueDate.Value, DateTime.Now.AddDays(7)).ToUniversalTime()
                        .ToString("o"),
            };


            return jobApiClient.Update(updateJob, jobId);
        }

        /// <summary>
        /// Two steps in order: the QueueTranslation pipeline works on the shared context first.
        /// UploadTranslation then receives its queued items with the job UID, name, authorize flag
        /// and target language names.
        /// </summary>
        protected void ProcessQueue(TranslationProfile profile, Job job, bool authorizeJob)
        {
            CorePipeline.Run(TranslationPipelineName, this.TranslationPipelineArgs);
            var uploadTranslationContext = new ProcessQueueContext
            {
                QueuedItems = this.TranslationPipelineArgs.QueuedItems,
                Profile = profile,
                TranslationJobUid = job.translationJobUid,
                JobName = job.jobName,
                AuthorizeJob = authorizeJob,
                TargetLocales = this.TranslationPipelineArgs.TargetLanguages.Select(x => x.Name)
            };

            CorePipeline.Run(UploadTranslationPipelineName, uploadTranslationContext);
        }

        protected override bool ActivePageChanging(string page, ref string newpage)
        {
            // The GetDialogOptions pipeline decides whether the options page is shown. If not, the
            // wizard jumps straight to the summary with subitems turned off. Otherwise the
            // pipeline's defaults preselect the subitems box and the related-items radio whose ID
            // equals RelatedItemsOption.
            if (newpage == OptionsPageId)
            {
                var args = new DialogOptionsPipelineArgs();
                CorePipeline.Run(GetDialogOptionsPipelineName, args);
                if (!args.ShowOptions)
                {
                    newpage = SummaryPageId;
                    this.TranslateSubitems.Checked = false;
                }
                else
                {
                    this.TranslateSubitems.Checked = args.TranslateSubitems;
                    this.NoRelated.Checked = args.RelatedItemsOption == NoRelated.ID;
                    this.LinkDBRelated.Checked = args.RelatedItemsOption == LinkDBRelated.ID;
                    this.DSRelated.Checked = args.RelatedItemsOption == DSRelated.ID;
                    this.DSChildRelated.Checked = args.RelatedItemsOption == DSChildRelated.ID;
                }
            }
            if (newpage == StatusPageId)
            {
                // Validation stops at the first failed check, and only the active tab's fields are
                // checked.
                if (!GetTargetLanguages(this.Tabs.Active == 0 ? TargetLanguagePrefix : ExistingTargetLanguagePrefix).Any())
                {
                    SheerResponse.Alert(Translate.Text("You must pick at least one target language."));
                    return false;
                }
                // An unparsable date becomes DateTime.MinValue, which counts as past and is
                // rejected.
                if (DateUtil.ParseDateTime(this.JobDueDate.Value, DateTime.MinValue) < DateTime.Now && this.Tabs.Active==0)
                {
                    SheerResponse.Alert(Translate.Text("Due date is invalid."));
                    return false;
                }
                if (string.IsNullOrEmpty(this.JobName.Value) && this.Tabs.Active == 0)
                {
                    SheerResponse.Alert(Translate.Text("Job name is empty."));
                    return false;
                }
                if (DateUtil.ParseDateTime(this.ExistingJobDueDate.Value, DateTime.MinValue) < DateTime.Now && this.Tabs.Active == 1)
                {
                    SheerResponse.Alert(Translate.Text("Due date is invalid."));
                    return false;
                }
                if (this.ExistingJobs.SelectedItem == null && this.Tabs.Active == 1)
                {
                    SheerResponse.Alert(Translate.Text("You must pick a job."));
                    return false;
                }

                // New job names must be unique: the API is queried by the typed name, and any
                // returned job whose name matches exactly blocks the move.
                if (this.Tabs.Active == 0)
                {
                    var item = this.GetSourceItem();
                    var profile = new ProfileService().GetProfile(item);
                    var jobApiClient = new JobApiClient(profile.GetAuthClient(), profile.ProjectId);
                    var jobs = jobApiClient.Get(JobName.Value);
                    if (jobs.Any(x => x.jobName == JobName.Value))
                    {
                        SheerResponse.Alert(Translate.Text("Job name is already used."));
                        return false;
                    }
                }
            }
            if (newpage == JobPageId)
            {
                // Leaving the item list requires at least one ticked item row.
                if (GetSelectedItems().Count == 0)
                {
                    SheerResponse.Alert(Translate.Text("You must pick at least one item."));
                    return false;
                }
                // The job page is the last step before submission, so Next is relabelled; every
                // other target page restores the label.
                this.NextButton.Header = Translate.Text("Submit");
            }
            else
            {
                this.NextButton.Header = Translate.Text("Next");
            }
            if (newpage == SummaryPageId)
            {
                var item = this.GetSourceItem();
                // Starting from the content tree root is refused.
                if (item.ID == ItemIDs.RootID)
                {
                    SheerResponse.Alert(Translate.Text("This dialog may only be called from Content or Page Editor."));
                    return false;
                }

                var profile = new ProfileService().GetProfile(item);
                if (profile == null)
                {
                    SheerResponse.Alert(Translate.Text("Create a settings profile for item translating."));
                    return false;
                }
                var jobApiClient = new JobApiClient(profile.GetAuthClient(), profile.ProjectId);
                // The job list is rebuilt each time the summary page is entered, from the jobs the
                // API returns for an empty name, sorted by name.
                this.ExistingJobs.Controls.Clear();
                var jobs = jobApiClient.Get("").OrderBy(x => x.jobName);
                var validJobs = new List<Job>();
                foreach (var job in jobs)
                {
                    // Only jobs awaiting authorization, in progress or completed are offered in
                    // the list.
                    if (job.jobStatus == AwaitingAuthorizationStatus || job.jobStatus == InProgressStatus ||
                        job.jobStatus == CompletedStatus)
                    {
                        ListItem listItem = new ListItem();
                        validJobs.Add(job);
                        this.ExistingJobs.Controls.Add(listItem);
                        listItem.Header = $"{job.jobName} ({JobStatusDictionary.GetStatusName(job.jobStatus)})";
                        // The value packs the UID and name so both can be recovered without
                        // another API call; see CreateOrUpdateTranslationJob.
                        listItem.Value = job.translationJobUid + "|" + job.jobName;
                    }
                }

                SheerResponse.Refresh(this.ExistingJobs);
                const int furtherdays = 7;
                this.JobDueDate.Value = DateUtil.ToIsoDate(DateTime.Now.AddDays(furtherdays));

                // The first listed job's due date and description prefill the existing-job fields;
                // with no valid jobs they are left as they were.
                if (validJobs.Any())
                {
                    this.ExistingJobDueDate.Value = DateUtil.ToIsoDate(DateUtil.ParseDateTime(validJobs.First().dueDate,
                        DateTime.Now.AddDays(furtherdays)));
                    this.ExistingJobDescription.Value = validJobs.First().description ?? string.Empty;
                }
                this.AuthorizeJob.Checked = profile.AuthorizeContent;
                this.AuthorizeExistingJob.Checked = profile.AuthorizeContent;

                SheerResponse.Refresh(this.ExistingJobDueDate);
                SheerResponse.Refresh(this.ExistingJobDescription);
                // Cleared before rebuilding so that visiting the summary again does not duplicate
                // the locale checkboxes.
                this.TargetLocales.Controls.Clear();
                this.ExistingTargetLocales.Controls.Clear();
                this.BuildTargetLanguagesList();
                Context.ClientPage.ClientResponse.Refresh(this.TargetLocales);
                Context.ClientPage.ClientResponse.Refresh(this.ExistingTargetLocales);

            }

            return base.ActivePageChanging(page, ref newpage);
        }

        /// <summary>
        /// Each posted form key with the given prefix contributes one language, parsed from the
        /// posted value. The result may be empty, which ActivePageChanging rejects.
        /// </summary>
        private static List<Language> GetTargetLanguages(string prefix)
        {
            var languages = new List<Language>();
            foreach (string key in Context.ClientPage.ClientRequest.Form.Keys)
            {
                if (key != null && key.StartsWith(prefix))
                {
                    var language = Language.Parse(Context.ClientPage.ClientRequest.Form[key]);
                    languages.Add(language);
                }
            }

            return languages;
        }

        /// <summary>
        /// Maps each picked Sitecore language to the profile's Lanvodex locale code by name; a
        /// language not in the profile is dropped without notice.
        /// </summary>
        private static List<string> GetLanvodexTargetLocales(TranslationProfile profile, string prefix)
        {
            var languages = new List<string>();
            foreach (string key in Context.ClientPage.ClientRequest.Form.Keys)
            {
                if (key != null && key.StartsWith(prefix))
                {
                    var language = Language.Parse(Context.ClientPage.ClientRequest.Form[key]);
                    Model.Locale pickedLocale = profile.Locales.FirstOrDefault(x => x.Name == language.Name);
                    if (pickedLocale != null)
                    {
                        languages.Add(pickedLocale.LanvodexLocale);
                    }
                }
            }

            return languages;
        }

        /// <summary>
        /// Looks the item up in the content database in the language named by the query string; the
        /// result is null when no such item exists.
        /// </summary>
        private Item GetSourceItem()
        {
            var itemId = WebUtil.GetQueryString(ItemIdParameter);
            var sourceLanguage = WebUtil.GetQueryString(SourceLanguageParameter);
            return Context.ContentDatabase.GetItem(itemId, LanguageManager.GetLanguage(sourceLanguage));
        }

        /// <summary>
        /// Collects the values of posted keys with the item prefix, which are the item IDs from
        /// ExclusionsPage's checkboxes.
        /// </summary>
        private List<string> GetSelectedItems()
        {
            List<string> selectedItems = new List<string>();
            var keys = Context.ClientPage.ClientRequest.Form.AllKeys.Where(x => x != null && x.StartsWith(SelectedItemPrefix));
            foreach (var key in keys)
            {
                selectedItems.Add(Context.ClientPage.ClientRequest.Form[key]);
            }

            return selectedItems;
        }

        /// <summary>
        /// Shows the profile's source language and name; with no profile the summary text is left
        /// unchanged. Line breaks become &lt;br&gt; tags because the text already carries HTML
        /// markup.
        /// </summary>
        private void ShowSummary()
        {
            StringBuilder summaryBuilder = new StringBuilder();
            var item = this.GetSourceItem();
            var profile = new ProfileService().GetProfile(item);
            if (profile == null)
            {
                return;
            }

            var sourceLanguage = Language.Parse(profile.SourceLanguage);

            summaryBuilder.AppendLine(string.Format(Translate.Text("<b>Source language:</b> {0}"),
                sourceLanguage.CultureInfo.DisplayName));
            summaryBuilder.AppendLine(Translate.Text("<b>Configuration profile:</b> {0}", profile.Name));
            this.SummaryText.Text = summaryBuilder.ToString().Replace(Environment.NewLine, BreakRowTag);
        }

        /// <summary>
        /// Handler for the existing-job list: reloads the chosen job's description and due date
        /// from the API, falling back to seven days ahead when the date cannot be parsed. Nothing
        /// changes if there is no profile or the job is not found.
        /// </summary>
        public void ExistingJobs_OnChange()
        {
            var item = this.GetSourceItem();
            var profile = new ProfileService().GetProfile(item);
            if (profile == null)
            {
                return;
            }
            var jobApiClient = new JobApiClient(profile.GetAuthClient(), profile.ProjectId);
            var job = jobApiClient.GetById(this.ExistingJobs.SelectedItem.Value.Split('|')[0]);
            if (job == null)
            {
                return;
            }

            this.ExistingJobDescription.Value = job.description ?? string.Empty;
            this.ExistingJobDueDate.Value = DateUtil.ToIsoDate(DateUtil.ParseDateTime(job.dueDate, DateTime.Now.AddDays(7)));


        }
    }
}
