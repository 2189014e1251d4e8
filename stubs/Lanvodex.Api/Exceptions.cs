// Stand-in for the product maker's API client exceptions (only the members the connector calls).
using System;

namespace Lanvodex.Api.Exceptions
{
    public class ThrottlingException : Exception
    {
        public ThrottlingException(string message) : base(message)
        {
            Source = ApiClientBase.SourceName;
        }
    }
}
