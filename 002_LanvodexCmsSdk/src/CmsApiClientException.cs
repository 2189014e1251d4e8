/*
 * Exception type whose only constructor takes no message or inner exception.
 */
using System;

namespace Lanvodex.Cms.Sdk
{
	class CmsApiClientException : Exception
	{
		public CmsApiClientException():base()
		{

		}
	}
}
