/*
 * Web API controller whose Jobs action returns the project's jobs sorted by name and whose Items
 * action returns a tree of a fixed set of master-database items. Both return empty results when
 * SecurityManager denies access. Items reads each item's full path, removes "/sitecore" and hands
 * the list to TreeBuilder. A static constructor registers the header filter globally, and the Get,
 * Post, Put and Delete actions do no work beyond Get's constant.
 */
namespace Lanvodex.Connector.Translation.Api
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Http;
    using Lanvodex.Api.Job;
    using Lanvodex.Api.Model;
    using Lanvodex.Connector.Extensions;
    using Lanvodex.Connector.Model;
    using Lanvodex.Connector.Security;
    using Lanvodex.Connector.Translation.Profile;
    using Sitecore.Data;
    using Sitecore.Data.Items;

    /// <summary>
    /// Controller for providing drop-down values
    /// </summary>
    public class TranslationController : ApiController
    {
        /// <summary>
        /// Static ctor
        /// </summary>
        static TranslationController()
        {
            // Runs once before the controller is first used and adds the filter to the global
            // configuration, so responses from Web API actions gain the
            // Access-Control-Allow-Origin header.
            GlobalConfiguration.Configuration.Filters.Add(new AddCustomHeaderFilter());
        }

        /// <summary>
        /// Get jobs from cloud
        /// </summary>
        /// <returns>List of jobs</returns>
        [HttpGet]
        public IEnumerable<Job> Jobs()
        {
            List<Job> jobs = new List<Job>();
            // When access is denied the caller gets an empty list, not an error.
            if (SecurityManager.AccessAllowed())
            {
                // Credentials and project come from the profile looked up for the Home item in
                // "en".
                var profile = new ProfileService().GetProfile("/sitecore/content/Home", "en");
                var jobClient = new JobApiClient(profile.GetAuthClient(), profile.ProjectId);
                var result = jobClient.Get(string.Empty);

                // Sorted by jobName so the drop-down lists jobs alphabetically.
                jobs = result.OrderBy(x => x.jobName).ToList();
            }

            return jobs;
        }

        /// <summary>
        /// Return site tree
        /// </summary>
        /// <returns>Node</returns>
        [HttpGet]
        public Node Items()
        {
            Node root = new Node();
            root.label = "sitecore";
            root.value = "/sitecore";
            // Denied callers get just the bare "/sitecore" root with no children.
            if (!SecurityManager.AccessAllowed())
            {
                return root;
            }

            List<Item> items = new List<Item>();
            // Missing items come back as null and are skipped below.
            items.Add(Database.GetDatabase("master").GetItem("/sitecore/content/Home/About-Launch-Sitecore"));
            items.Add(Database.GetDatabase("master").GetItem("/sitecore/content/Home/About-Launch-Sitecore/Getting-Started"));
            items.Add(Database.GetDatabase("master").GetItem("/sitecore/content/Home/About-Launch-Sitecore/Building-the-Site"));
            items.Add(Database.GetDatabase("master").GetItem("/sitecore/content/Home/Glossary/Layout"));
            items.Add(Database.GetDatabase("master").GetItem("/sitecore/media library/Images/Social/Connector/Facebook"));

            List<string> paths = new List<string>();
            foreach (Item item in items.Where(x => x != null))
            {
                // Strips "/sitecore", so "/sitecore/content/Home/Glossary/Layout" becomes
                // "/content/Home/Glossary/Layout", the shape TreeBuilder expects.
                var path = item.Paths.FullPath.Replace("/sitecore", string.Empty);
                paths.Add(path);
            }

            var builder = new TreeBuilder();
            // With parent "sitecore", the Layout node's value becomes
            // "sitecore/content/Home/Glossary/Layout".
            builder.AddChildNodes(root, "sitecore", paths);

            return root;
        }

        /// <summary>
        /// Provide placeholder
        /// </summary>
        /// <param name="id">Job identifier</param>
        /// <returns>Placeholder value</returns>
        public string Get(int id)
        {
            // Returns the same string whatever id is passed.
            return "value";
        }

        /// <summary>
        /// Translation request
        /// </summary>
        /// <param name="value">Request instance</param>
        public void Post([FromBody]TranslationRequest value)
        {
        }
        /// <summary>
        /// Placeholder PUT
        /// </summary>
        /// <param name="id">Job identifier</param>
        /// <param name="value">Instance</param>
        public void Put(int id, [FromBody]string value)
        {
        }

        /// <summary>
        /// Placeholder DELETE
        /// </summary>
        /// <param name="id">Job identifier</param>
        public void Delete(int id)
        {
        }
    }
}
