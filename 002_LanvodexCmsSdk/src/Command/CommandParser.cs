/*
 * Turns a JSON message into a typed command by reading it as a BaseCommand, finding the prototype
 * whose CommandName equals its cmd, cloning it and copying the fields in. The prototype list is
 * static and built once; matching is exact and case-sensitive, and an unknown or missing cmd
 * returns null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Lanvodex.Cms.Sdk.Command
{
    class CommandParser
    {
        private static readonly List<BaseCommand> commandPrototypes;

        static CommandParser()
        {
            commandPrototypes = new List<BaseCommand>();
            commandPrototypes.Add(new GetHtmlCommand());
            commandPrototypes.Add(new GetResourceCommand());
            commandPrototypes.Add(new AuthenticationError());
            commandPrototypes.Add(new AuthenticationSuccess());
            commandPrototypes.Add(new Disconnect());
        }

        public BaseCommand Parse(string json)
        {
            BaseCommand baseCommand = JsonConvert.DeserializeObject<BaseCommand>(json);

            var prototype = commandPrototypes.FirstOrDefault(x => x.CommandName == baseCommand.cmd);

            if (prototype != null)
            {
                BaseCommand command = prototype.Clone() as BaseCommand;
                command.Initialize(baseCommand);
                return command;
            }
            return null;
        }
    }
}
