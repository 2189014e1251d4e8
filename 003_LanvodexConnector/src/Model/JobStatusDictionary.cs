/*
 * Maps job status codes to display labels; a code missing from the table is returned unchanged, so
 * "CANCELLED" comes back as "CANCELLED".
 */
using System.Collections.Generic;

namespace Lanvodex.Connector.Model
{
    public class JobStatusDictionary
    {
        private static readonly Dictionary<string, string> Statuses;

        static JobStatusDictionary()
        {
            Statuses = new Dictionary<string, string>();
            Statuses.Add("IN_PROGRESS", "In progress");
            Statuses.Add("AWAITING_AUTHORIZATION", "Awaiting authorization");
            Statuses.Add("COMPLETED", "Completed");
        }

        public static string GetStatusName(string statusId)
        {
            // A null statusId throws ArgumentNullException from ContainsKey.
            if (Statuses.ContainsKey(statusId))
            {
                return Statuses[statusId];
            }

            return statusId;
        }
    }
}
