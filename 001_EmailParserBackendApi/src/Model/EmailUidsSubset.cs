/*
 * Holds a list of email uids alongside one integer, number.
 */
using System.Collections.Generic;

namespace EmailParserBackendApi.Model
{
    public class EmailUidsSubset
    {
        public List<string> uids;
        public int number;
    }
}
