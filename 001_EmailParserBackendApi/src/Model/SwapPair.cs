/*
 * Names two indexes, index_a and index_b, to swap.
 */
using EmailParserBackendApi.InternalServices;

namespace EmailParserBackendApi.Model
{
    public class SwapPair
    {
        public int index_a, index_b;
    }

}
