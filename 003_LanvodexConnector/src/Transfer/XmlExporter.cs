/*
 * Exports an item's translatable fields to an indented UTF-8 XML file under ~/temp by running the
 * exportItemXml pipeline. It decides whether the item needs translation by hashing the
 * concatenated values of its translatable fields; without a profile none are. An export that wrote
 * no fields deletes its file and returns an empty path. The profile comes from the caller or from a
 * lookup in master.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.IO;
using Sitecore.Pipelines;
using Lanvodex.Connector.Extensions;
using Lanvodex.Connector.Model;
using Lanvodex.Connector.Translation.Pipelines.ExportItemXml;
using Lanvodex.Connector.Translation.Profile;

namespace Lanvodex.Connector.Transfer
{
    public class XmlExporter : ITranslationDataExporter
    {
        public const string XmlFileFormat = "xml";
        private const string ExportItemXmlPipelineName = "exportItemXml";
        private const string EmptyStringHash = "D41D8CD98F00B204E9800998ECF8427E";

        private readonly Item sourceItem;
        private readonly TranslationProfile profile;

        public virtual bool ShouldBeTranslated
        {
            get
            {
                // False only when GetRevision returns exactly this constant.
                return GetRevision() != EmptyStringHash;
            }
        }

        public string FileFormat
        {
            get { return XmlFileFormat; }
        }

        public XmlExporter(Item sourceItem)
        {
            Assert.IsNotNull(sourceItem, "sourceItem cannot be null");

            // The profile may be null here when the item has none; the other constructor requires
            // one.
            var profileService = new ProfileService(Database.GetDatabase("master"));
            profile = profileService.GetProfile(sourceItem);
            this.sourceItem = sourceItem;
        }

        public XmlExporter(Item sourceItem, TranslationProfile profile)
        {
            Assert.IsNotNull(sourceItem, "sourceItem cannot be null");
            Assert.IsNotNull(profile, "profile cannot be null");

            this.profile = profile;
            this.sourceItem = sourceItem;
        }

        public virtual string Export()
        {
            var tempPath = FileUtil.MapPath(string.Format("~/temp/{0}_{1}.xml", Guid.NewGuid(), sourceItem.ID));

            var args = new ExportItemXmlArgs();

            // Disposing the writer closes the file before the path is returned.
            using (XmlTextWriter writer = new XmlTextWriter(tempPath, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();

                args.SourceItem = sourceItem;
                args.Writer = writer;
                args.Profile = profile;

                CorePipeline.Run(ExportItemXmlPipelineName, args);
            }

            // Set by AddFieldValues once at least one field has been written.
            if (args.HasFields == false)
            {
                System.IO.File.Delete(tempPath);
                return string.Empty;
            }

            return tempPath;
        }

        public string GetRevision()
        {
            var exporter = new FieldExporter();

            if (profile == null)
                return EmptyStringHash;

            string revision = string.Empty;

            // Sorting by field ID string keeps the concatenation order, and so the hash, stable
            // whatever the template's field order. For example, translatable fields holding
            // "Hello" and "World" hash the string "HelloWorld".
            foreach (TemplateFieldItem templateField in sourceItem.Template.Fields.OrderBy(f => f.ID.ToString()))
            {
                Field field = sourceItem.Fields[templateField.ID];
                if (exporter.Translatable(field, profile))
                    revision += field.Value;
            }

            return revision.CalculateMd5Hash();
        }
    }
}
