/*
 * Builds four install packages when the page loads. Each is built from a package definition XML in
 * the data folder's packages directory and written as a zip whose name carries this assembly's
 * file version. Security checks are suspended and the shell site is active for the whole run, and
 * the start and finish are logged.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.Install;
using Sitecore.Install.Framework;
using Sitecore.SecurityModel;
using Sitecore.StringExtensions;
using Lanvodex.Connector.Diagnostics;

namespace Lanvodex.Connector.Build
{
    public class Package : Page
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Read from the assembly that contains this page, so all four zips carry the same
            // version string.
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            using (new SecurityDisabler())
            {
                // Package generation runs in the shell site context.
                Sitecore.Context.SetActiveSite("shell");
                LanvodexLogger.Log.Info("BUILD: GeneratePackage started");

                // Each call gets its own processing context. An exception from any call ends the
                // page load and skips the packages after it.
                PackageGenerator.GeneratePackage(Settings.DataFolder + "/packages/Lanvodex.Connector.xml",
                    Settings.DataFolder + @"/packages/Lanvodex.Connector.ver.{0}.zip".FormatWith(version), new SimpleProcessingContext());
                PackageGenerator.GeneratePackage(Settings.DataFolder + "/packages/Lanvodex.Connector.Remote.xml",
                    Settings.DataFolder + @"/packages/Lanvodex.Connector.Remote.ver.{0}.zip".FormatWith(version), new SimpleProcessingContext());
                PackageGenerator.GeneratePackage(Settings.DataFolder + "/packages/Lanvodex.Connector.LinkFieldTranslator.xml",
                    Settings.DataFolder + @"/packages/Lanvodex.Connector.LinkFieldTranslator.ver.{0}.zip".FormatWith(version),
                    new SimpleProcessingContext());
                PackageGenerator.GeneratePackage(Settings.DataFolder + @"/packages/Lanvodex Development Tools.xml",
                    Settings.DataFolder + @"/packages/Lanvodex Development Tools.ver.{0}.zip".FormatWith(version),
                    new SimpleProcessingContext());

                LanvodexLogger.Log.Info("BUILD: GeneratePackage complete");
            }
        }
    }
}
