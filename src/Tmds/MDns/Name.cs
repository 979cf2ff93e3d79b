using System;
using System.Collections.Generic;
using System.Linq;

namespace Tmds.MDns
{
    /// <summary>
    /// A domain name as its labels, for example "Chg1", "_valnorix_bms", "_tcp", "local".
    /// </summary>
    class Name
    {
        readonly List<string> labels;

        public Name(IEnumerable<string> labels)
        {
            this.labels = new List<string>(labels);
        }

        /// <summary>
        /// The name without its first n labels, for example the service type of an instance name.
        /// </summary>
        public Name SubName(int n)
        {
            return new Name(labels.Skip(n));
        }

        /// <summary>
        /// The labels joined with dots, ending with the dot of the root: "Chg1._valnorix_bms._tcp.local.".
        /// The root name alone is ".".
        /// </summary>
        public override string ToString()
        {
            return string.Join(".", labels) + ".";
        }
    }
}
