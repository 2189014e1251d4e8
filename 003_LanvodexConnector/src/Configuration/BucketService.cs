/*
 * Resolves the bucket name. The Lanvodex.BucketName setting wins, then the name stored on the
 * bucket item. Otherwise a new GUID is generated and saved on that item with security disabled, so
 * later calls return the same name. A missing bucket item yields an empty string.
 */
namespace Lanvodex.Connector.Configuration
{
  using System;
  using Sitecore.Configuration;
  using Sitecore.Data;
  using Sitecore.SecurityModel;
  using Translation;

  public class BucketService
  {
    public string GetBucketName(Database database)
    {
      var bucketName = Settings.GetSetting("Lanvodex.BucketName");

      if (!string.IsNullOrEmpty(bucketName))
      {
        return bucketName;
      }

      var bucketItem = database.GetItem(ModuleConstants.BucketItemID);

      if (bucketItem == null)
      {
        return string.Empty;
      }

      bucketName = bucketItem[ModuleConstants.BucketNameSetting];

      if (!string.IsNullOrEmpty(bucketName))
      {
        return bucketName;
      }
      
      bucketName = Guid.NewGuid().ToString();

      using (new SecurityDisabler())
      {
        bucketItem.Editing.BeginEdit();
        bucketItem[ModuleConstants.BucketNameSetting] = bucketName;
        bucketItem.Editing.EndEdit();
      }

      return bucketName;
    }
  }
}
