using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Lanvodex.Cms.Sdk.Command
{
    /// <summary>
    /// Turns a JSON message into an instance of the command subclass whose CommandName equals its
    /// cmd field.
    /// </summary>
    class CommandParser
    {
        /// <summary>
        /// Each entry is a prototype that is cloned for every message, so the shared instances are
        /// never changed.
        /// </summary>
        private static readonly List<BaseCommand> commandTypes;

        static CommandParser()
        {
            commandTypes = new List<BaseCommand>();
            commandTypes.Add(new GetHtmlCommand());
            commandTypes.Add(new GetResourceCommand());
            commandTypes.Add(new AuthenticationError());
            commandTypes.Add(new AuthenticationSuccess());
            commandTypes.Add(new Disconnect());
        }

        public BaseCommand Parse(string json)
        {
            // Only cmd, uri and rid are read; other JSON fields are dropped. A null cmd matches no
            // prototype.
            BaseCommand baseCommand = JsonConvert.DeserializeObject<BaseCommand>(json);

            // Comparison is ordinal and case-sensitive; the first matching prototype wins.
            var value = commandTypes.FirstOrDefault(x => x.CommandName == baseCommand.cmd);

            if (value != null)
            {
                BaseCommand bc = value.Clone() as BaseCommand;
                bc.Initialize(baseCommand);
                return bc;
            }
            return null;
        }
    }
}
