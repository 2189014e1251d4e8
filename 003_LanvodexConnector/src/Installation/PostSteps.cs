/*
 * An installation post-step that deletes four items, each looked up by a fixed ID: two in the core
 * database and two in master. Each item is deleted only if it is found, so running the step again
 * does nothing once the items are gone.
 */
namespace Lanvodex.Connector.Installation
{
  using System.Collections.Specialized;
  using Connector.Translation.Status;
  using global::Sitecore.Configuration;
  using global::Sitecore.Install.Framework;

  public class PostSteps : IPostStep
  {
    public void Run(ITaskOutput output, NameValueCollection metaData)
    {
      // GetItem returns null for an absent item, and the check below turns that case into a no-op.
      var processSiteOutputPipeline = Factory.GetDatabase("core").GetItem("{A7579D9D-5F02-4BBF-BB8C-871B0D1FA613}");
      if (processSiteOutputPipeline != null)
      {
        processSiteOutputPipeline.Delete();
      }
      var renderingContentsResolverPipeline = Factory.GetDatabase("core").GetItem("{31B62994-2E87-4706-8AFB-FA06C8E3D80C}");
      if (renderingContentsResolverPipeline != null)
      {
        renderingContentsResolverPipeline.Delete();
      }

      // Remove obsolete item from master
      var connectorPipelinesFolder = Factory.GetDatabase("master").GetItem("{6015695A-EDFA-4D70-8214-E596BF7709A6}");
      if (connectorPipelinesFolder != null)
      {
        connectorPipelinesFolder.Delete();
      }

      // Remove obsolete item from master
      var connectorTranslationStatus = Factory.GetDatabase("master").GetItem("{B7320652-94FE-475D-8F2C-9148A129F0E4}");
      if (connectorTranslationStatus != null)
      {
        connectorTranslationStatus.Delete();
      }
    }
  }
}
