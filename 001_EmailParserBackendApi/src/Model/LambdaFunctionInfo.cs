/*
 * Holds a function's name, description, arn and code_sha_256 strings.
 */
namespace EmailParserBackendApi.Model
{
    public class LambdaFunctionInfo
    {
        public string name;
        public string description;
        public string arn;
        public string code_sha_256;
    }
}
