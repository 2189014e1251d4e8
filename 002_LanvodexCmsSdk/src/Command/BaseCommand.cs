/*
 * Defines the fields every server message carries, cmd, uri and rid, plus prototypes whose
 * CommandName selects the matching type. CommandParser clones a prototype with Clone and copies
 * the deserialized fields in with Initialize.
 */
using System;

namespace Lanvodex.Cms.Sdk.Command
{
    public class BaseCommand : ICloneable
    {
        /// <summary>
        /// Copies only the three wire fields; the subclasses shown add no fields of their own.
        /// </summary>
        public void Initialize(BaseCommand baseCommand)
        {
            cmd = baseCommand.cmd;
            uri = baseCommand.uri;
            rid = baseCommand.rid;
        }

        public virtual string CommandName
        {
            get { return string.Empty; }
        }

        public string cmd { get; set; }
        public string uri { get; set; }
        public string rid { get; set; }
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    class AuthenticationError : BaseCommand
    {
        public override string CommandName
        {
            get { return "authenticationError"; }
        }
    }

    class AuthenticationSuccess : BaseCommand
    {
        public override string CommandName
        {
            get { return "authenticationSuccess"; }
        }
    }

    class Disconnect : BaseCommand
    {
        public override string CommandName
        {
            get { return "disconnect"; }
        }
    }
}
