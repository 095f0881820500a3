/*
 * Base for script parsers: a script overrides ExtractTextFrom to return the strings it pulls from
 * input_text; Print sends text to the output.
 */
using System.Collections.Generic;

namespace EmailParserBackendApi.ScriptingInterface
{
    public abstract class ScriptBasedParser
    {
        public abstract List<string> ExtractTextFrom(string input_text);

        public void Print(string message)
        {
            InternalServices.OutputHandler.SendMessage(
                message,
                InternalServices.OutputHandler.MessageType.general,
                null,null, null, -1,""
            );
        }
    }
}
