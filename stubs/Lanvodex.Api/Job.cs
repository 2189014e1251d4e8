// Stand-in for the product maker's job API client (only the members the connector calls).
namespace Lanvodex.Api.Job
{
    using System.Collections.Generic;
    using Lanvodex.Api.Authentication;
    using Lanvodex.Api.Model;

    public class JobApiClient : ApiClientBase
    {
        public JobApiClient(IAuthenticationStrategy auth, string projectId) : base(auth, projectId)
        {
        }

        public List<Job> Get(string jobName)
        {
            return Call<ListResult<Job>>("GET", ProjectPath("/jobs?jobName=" + Query(jobName))).items;
        }

        public Job GetById(string translationJobUid)
        {
            return Call<Job>("GET", ProjectPath("/jobs/" + Query(translationJobUid)));
        }

        public Job Create(CreateJob job)
        {
            return Call<Job>("POST", ProjectPath("/jobs"), job);
        }

        public Job Update(UpdateJob job, string translationJobUid)
        {
            return Call<Job>("PUT", ProjectPath("/jobs/" + Query(translationJobUid)), job);
        }
    }
}
