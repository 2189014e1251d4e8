// Stand-in for the host CMS's Sitecore.Configuration.Factory: databases, sites, and objects built from config nodes.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Sitecore.Data;
using Sitecore.Sites;

namespace Sitecore.Configuration
{
    public static class Factory
    {
        private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase;

        public static Database GetDatabase(string name)
        {
            return Database.GetDatabase(name);
        }

        public static SiteContext GetSite(string name)
        {
            return SiteContextFactory.GetSiteContext(name);
        }

        public static object CreateObject(string configPath, bool assert)
        {
            var node = ConfigReader.GetConfigNode(configPath);
            if (node == null && assert)
            {
                throw new InvalidOperationException("No configuration node: " + configPath);
            }

            return node == null ? null : CreateObject(node);
        }

        internal static object CreateObject(XmlNode node)
        {
            // Only the type attribute is read here: Sitecore's ref and singleInstance attributes
            // and its param constructor arguments are not supported, and a param child is looked
            // up as a property instead.
            var typeName = node.Attributes == null || node.Attributes["type"] == null ? null : node.Attributes["type"].Value;
            if (typeName == null)
            {
                return node.InnerText.Trim();
            }

            var instance = Activator.CreateInstance(Type.GetType(typeName, true), true);
            foreach (var child in node.ChildNodes.OfType<XmlElement>())
            {
                var hint = child.GetAttribute("hint");
                if (hint.StartsWith("list:") || hint.StartsWith("raw:"))
                {
                    var method = instance.GetType().GetMethod(hint.Substring(hint.IndexOf(':') + 1), Members);
                    foreach (var element in child.ChildNodes.OfType<XmlElement>())
                    {
                        method.Invoke(instance, new[] { hint.StartsWith("raw:") ? element : Convert(CreateObject(element), method.GetParameters()[0].ParameterType) });
                    }

                    continue;
                }

                var property = instance.GetType().GetProperty(child.Name, Members);
                if (property == null)
                {
                    throw new InvalidOperationException(instance.GetType() + " has no property " + child.Name);
                }

                if (typeof(IList).IsAssignableFrom(property.PropertyType) && child.ChildNodes.OfType<XmlElement>().Any())
                {
                    var list = (IList)property.GetValue(instance);
                    if (list == null)
                    {
                        property.SetValue(instance, list = (IList)Activator.CreateInstance(property.PropertyType));
                    }

                    var elementType = property.PropertyType.IsGenericType ? property.PropertyType.GetGenericArguments()[0] : typeof(object);
                    foreach (var element in child.ChildNodes.OfType<XmlElement>())
                    {
                        list.Add(Convert(CreateObject(element), elementType));
                    }

                    continue;
                }

                property.SetValue(instance, Convert(CreateObject(child), property.PropertyType));
            }

            return instance;
        }

        private static object Convert(object value, Type type)
        {
            var text = value as string;
            if (text == null || type.IsInstanceOfType(value))
            {
                return value;
            }

            if (type == typeof(bool))
            {
                return MainUtil.GetBool(text, false);
            }

            return type == typeof(TimeSpan) ? TimeSpan.Parse(text, CultureInfo.InvariantCulture) : System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
