// Stand-in for the host CMS's packages. A definition file is <package><postStep>type</postStep><files><file>/bin/x.dll</file></files></package>;
// the zip holds it as package.xml plus the listed files of the web root; installing writes the files that differ (rewriting an
// unchanged bin file would restart the site) and runs the post step it names.
using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Sitecore.Install.Framework;
using Sitecore.IO;

namespace Sitecore.Install
{
    public static class PackageGenerator
    {
        public static void GeneratePackage(string definitionFile, string zipFile, SimpleProcessingContext context)
        {
            var definition = new XmlDocument();
            definition.Load(definitionFile);
            using (var zip = new ZipArchive(File.Create(zipFile), ZipArchiveMode.Create))
            {
                AddEntry(zip, definitionFile, "package.xml");
                foreach (XmlNode file in definition.SelectNodes("/package/files/file"))
                {
                    AddEntry(zip, FileUtil.MapPath(file.InnerText.Trim()), file.InnerText.Trim().TrimStart('/'));
                }
            }
        }

        private static void AddEntry(ZipArchive zip, string file, string name)
        {
            using (var source = File.OpenRead(file))
            using (var target = zip.CreateEntry(name).Open())
            {
                source.CopyTo(target);
            }
        }
    }

    public static class Installer
    {
        public static void InstallPackage(string zipFile, ITaskOutput output)
        {
            var definition = new XmlDocument();
            using (var zip = new ZipArchive(File.OpenRead(zipFile)))
            {
                using (var stream = zip.GetEntry("package.xml").Open())
                {
                    definition.Load(stream);
                }

                foreach (var entry in zip.Entries.Where(e => e.FullName != "package.xml"))
                {
                    var target = FileUtil.MapPath("/" + entry.FullName);
                    var bytes = new MemoryStream();
                    using (var source = entry.Open())
                    {
                        source.CopyTo(bytes);
                    }

                    if (!File.Exists(target) || !File.ReadAllBytes(target).SequenceEqual(bytes.ToArray()))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.WriteAllBytes(target, bytes.ToArray());
                    }
                }
            }

            var postStep = definition.SelectSingleNode("/package/postStep");
            // The post step gets an empty NameValueCollection as its metadata in this stub,
            // whereas Sitecore hands a post step the installed package's metadata.
            if (postStep != null)
            {
                ((IPostStep)Activator.CreateInstance(Type.GetType(postStep.InnerText.Trim(), true))).Run(output, new NameValueCollection());
            }
        }
    }
}

namespace Sitecore.Install.Framework
{
    public interface IPostStep
    {
        void Run(ITaskOutput output, NameValueCollection metaData);
    }

    /// <summary>
    /// ITaskOutput declares no members in this stub, unlike Sitecore's, which has output methods
    /// such as Alert and Confirm.
    /// </summary>
    public interface ITaskOutput
    {
    }

    public class SimpleProcessingContext
    {
    }
}
