/*
 * Records a move of one item from old_index to new_index.
 */
using EmailParserBackendApi.InternalServices;

namespace EmailParserBackendApi.Model
{
    public class MovePair
    {
        public int new_index;
        public int old_index;
    }

}
