// Stand-in for PetaPoco's Sql builder (only the members the connector calls).
namespace PetaPoco
{
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;

    public class Sql
    {
        private readonly StringBuilder sql = new StringBuilder();

        private readonly List<object> args = new List<object>();

        private Sql()
        {
        }

        public static Sql Builder
        {
            get { return new Sql(); }
        }

        internal string SQL
        {
            get { return this.sql.ToString(); }
        }

        internal object[] Arguments
        {
            get { return this.args.ToArray(); }
        }

        // each fragment numbers its own arguments from @0; they become @p<n> over the whole statement
        public Sql Append(string sql, params object[] args)
        {
            var offset = this.args.Count;
            if (this.sql.Length > 0)
            {
                this.sql.Append('\n');
            }

            this.sql.Append(Regex.Replace(sql, @"(?<![\w@])@(\d+)", m => "@p" + (offset + int.Parse(m.Groups[1].Value))));
            this.args.AddRange(args);
            return this;
        }
    }
}
