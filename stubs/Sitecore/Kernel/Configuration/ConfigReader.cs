// Stand-in for the host CMS's config reader: reads App_Config/Include/*.config of a web root in name order
// into settings, pipelines (a processor may say patch:before/after="*[@type='...']"), commands, event handlers,
// scheduled agents (a later agent of the same type and method replaces the earlier one) and the nodes Factory builds objects from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Sitecore.Events;
using Sitecore.Pipelines;

namespace Sitecore.Configuration
{
    public static class ConfigReader
    {
        private const string PatchNamespace = "urn:config-patch";
        private static readonly XmlDocument Config = new XmlDocument();

        static ConfigReader()
        {
            Config.AppendChild(Config.CreateElement("sitecore"));
        }

        public static Dictionary<string, string> Commands { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static List<ScheduledAgent> Agents { get; } = new List<ScheduledAgent>();

        public static void Load(string webRoot)
        {
            // Only files directly in App_Config/Include are read; Sitecore also reads the include
            // files in its subfolders, which this stub skips.
            foreach (var file in Directory.GetFiles(Path.Combine(webRoot, "App_Config", "Include"), "*.config").OrderBy(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase))
            {
                var document = new XmlDocument();
                document.Load(file);
                var root = document.SelectSingleNode("/configuration/sitecore") ?? document.DocumentElement;
                foreach (var section in root.ChildNodes.OfType<XmlElement>())
                {
                    Read(section);
                }
            }
        }

        internal static XmlNode GetConfigNode(string path)
        {
            return Config.SelectNodes("/sitecore/" + path).Cast<XmlNode>().LastOrDefault();
        }

        private static void Read(XmlElement section)
        {
            var elements = section.ChildNodes.OfType<XmlElement>();
            switch (section.Name)
            {
                case "settings":
                    foreach (var setting in elements)
                    {
                        Settings.Set(setting.GetAttribute("name"), setting.GetAttribute("value"));
                    }

                    break;
                case "pipelines":
                case "processors":
                    foreach (var pipeline in elements)
                    {
                        foreach (var processor in pipeline.ChildNodes.OfType<XmlElement>())
                        {
                            // Only patch:before and patch:after are honored here, and only with a
                            // type anchor; Sitecore also honors patch:instead, patch:delete and
                            // other XPath anchors.
                            var patch = processor.GetAttributeNode("before", PatchNamespace) ?? processor.GetAttributeNode("after", PatchNamespace);
                            var anchor = patch == null ? null : Type.GetType(Regex.Match(patch.Value, "@type='([^']+)'").Groups[1].Value, true);
                            CorePipeline.AddProcessor(pipeline.Name, Factory.CreateObject(processor), Method(processor, "Process"), anchor, patch != null && patch.LocalName == "after");
                        }
                    }

                    break;
                case "commands":
                    foreach (var command in elements)
                    {
                        Commands[command.GetAttribute("name")] = command.GetAttribute("type");
                    }

                    break;
                case "events":
                    foreach (var eventNode in elements)
                    {
                        foreach (var handler in eventNode.ChildNodes.OfType<XmlElement>())
                        {
                            Event.Subscribe(eventNode.GetAttribute("name"), (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), Factory.CreateObject(handler), handler.GetAttribute("method")));
                        }
                    }

                    break;
                case "scheduling":
                    foreach (var agent in elements.Where(e => e.Name == "agent"))
                    {
                        Agents.RemoveAll(a => a.Instance.GetType() == Type.GetType(agent.GetAttribute("type"), true) && a.Method == Method(agent, "Execute"));
                        Agents.Add(new ScheduledAgent(Factory.CreateObject(agent), Method(agent, "Execute"), TimeSpan.Parse(agent.GetAttribute("interval"))));
                    }

                    break;
                default:
                    // Each section is appended whole, and GetConfigNode takes the last match, so a
                    // section from a later file hides an earlier one rather than merging into it
                    // as Sitecore's patching does.
                    Config.DocumentElement.AppendChild(Config.ImportNode(section, true));
                    break;
            }
        }

        private static string Method(XmlElement element, string defaultMethod)
        {
            return element.HasAttribute("method") ? element.GetAttribute("method") : defaultMethod;
        }
    }

    public class ScheduledAgent
    {
        public ScheduledAgent(object instance, string method, TimeSpan interval)
        {
            this.Instance = instance;
            this.Method = method;
            this.Interval = interval;
        }

        public object Instance { get; private set; }

        public string Method { get; private set; }

        public TimeSpan Interval { get; private set; }

        public void Run()
        {
            this.Instance.GetType().GetMethod(this.Method).Invoke(this.Instance, null);
        }
    }
}
