/*
 * Extends the batch API client so file uploads are retried when the service throttles. Other
 * exceptions, and a fourth throttling failure, reach the caller.
 */
namespace Lanvodex.Connector.Extensions
{
  using System;
  using Diagnostics;
  using Polly;
  using Lanvodex.Api.Authentication;
  using Lanvodex.Api.Batch;
  using Lanvodex.Api.Exceptions;
  using Lanvodex.Api.Model;

  public class ResilientApiClient : BatchApiClient
  {
    public ResilientApiClient(IAuthenticationStrategy auth, string projectId, string callbackUrl) :
      base(auth, projectId, callbackUrl)
    {
    }

    public override BatchUploadResult UploadFile(BatchUpload batch)
    {
      BatchUploadResult result = null;
      // Waits 2, 10 and 20 seconds before the first, second and third retries, and logs each
      // failed attempt with its retry number.
      Policy.Handle<ThrottlingException>().WaitAndRetry(new[]
      {
        TimeSpan.FromSeconds(2),
        TimeSpan.FromSeconds(10),
        TimeSpan.FromSeconds(20)
      }, (exception, timeSpan, retryCount, context) =>
      {
        LanvodexLogger.Log.Error(
          $"ResilientApiClient: UploadFile failed (will retry) for fileUri=\"{batch.FileUri}\", batchUid=\"{batch.BatchUid}\", attempt={retryCount}, error={exception.Message}");
      }).Execute(() => result = UploadFileCore(batch));
      return result;
    }

    /// <summary>
    /// Calls the base upload directly, because calling UploadFile here would re-enter the retry
    /// wrapper.
    /// </summary>
    private BatchUploadResult UploadFileCore(BatchUpload batch)
    {
      return base.UploadFile(batch);
    }
  }
}
