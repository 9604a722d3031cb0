// Stand-in for the server-side ADOMD library (Microsoft.AnalysisServices.AdomdServer), not the
// real one: no cube is queried. A Set holds the tuples a SetBuilder was given, and a host makes
// a Tuple from a member's name.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.AnalysisServices.AdomdServer
{
    public class Tuple
    {
        private string member;

        public Tuple(string member)
        {
            this.member = member;
        }

        public override string ToString()
        {
            return member;
        }
    }

    public class Set
    {
        internal Set(Tuple[] tuples)
        {
            Tuples = new ReadOnlyCollection<Tuple>(tuples);
        }

        public ReadOnlyCollection<Tuple> Tuples { get; private set; }
    }

    public class SetBuilder
    {
        private List<Tuple> tuples = new List<Tuple>();

        public void Add(Tuple tuple)
        {
            tuples.Add(tuple);
        }

        public Set ToSet()
        {
            return new Set(tuples.ToArray());
        }
    }
}
