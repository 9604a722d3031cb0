/*
 * Thins an MDX set by keeping every nth tuple, and counts a set's tuples.
 */
namespace AdoMdServer
{
    using Microsoft.AnalysisServices.AdomdServer;

    public class AdoMdServer
    {
        public static Set CustomFilter(Set mdxSet, int samplingPercentage)
        {
            SetBuilder sb = new SetBuilder();
            // With samplingPercentage 3, indices 0, 3, 6 are kept, roughly a third; zero throws
            // DivideByZeroException from the modulo.
            int tupleCount = mdxSet.Tuples.Count;
            // Return every samplingPercentageth tuple
            for (int i = 0; i < tupleCount; i++)
                if ((i % samplingPercentage) == 0)
                    sb.Add(mdxSet.Tuples[i]);
            return sb.ToSet();
        }

        public int TupleCount(Set mdxSet)
        {
            return mdxSet.Tuples.Count;
        }
    }
}
