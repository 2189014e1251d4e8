// Stand-in for the product maker's project and audit API clients (only the members the connector calls).
namespace Lanvodex.Api.Project
{
    using System.Collections.Generic;
    using Lanvodex.Api.Authentication;
    using Lanvodex.Api.Model;

    public class ProjectApiClient : ApiClientBase
    {
        public ProjectApiClient(IAuthenticationStrategy auth, string projectId) : base(auth, projectId)
        {
        }

        public ProjectData GetProjectData()
        {
            return Call<ProjectData>("GET", ProjectPath(string.Empty));
        }
    }

    public class AuditApiClient<T> : ApiClientBase where T : BaseAuditLog
    {
        public AuditApiClient(IAuthenticationStrategy auth, string projectId) : base(auth, projectId)
        {
        }

        public void Create(T record)
        {
            Call("POST", ProjectPath("/audit"), record);
        }

        public ListResult<T> GetPage(Dictionary<string, string> query, string sort, int limit, int offset)
        {
            return Call<ListResult<T>>("POST", ProjectPath("/audit/search"), new { query, sort, limit, offset });
        }
    }
}
