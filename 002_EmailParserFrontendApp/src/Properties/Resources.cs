using System.IO;
using System.Reflection;
using System.Text;

namespace EmailParserFrontendApp.Properties
{
    /// <summary>
    /// The sample email and the sample scripts, kept as files in Properties/Resources and embedded in
    /// the assembly (see the project file).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The email the sample configuration (MainWindow.CreateSampleConfiguration) is made for.
        /// </summary>
        internal static byte[] sample_eml
        {
            get { return ReadBytes("comunicacion_contrato.eml"); }
        }

        /// <summary>
        /// A C# field script: a public class derived from the backend's ScriptBasedParser.
        /// </summary>
        internal static string SampleScriptFieldCS
        {
            get { return Encoding.UTF8.GetString(ReadBytes("SampleScriptFieldCS.txt")); }
        }

        /// <summary>
        /// A C# filter script: a public class derived from the backend's ScriptBasedEmailFilter.
        /// </summary>
        internal static string SampleScriptFilter
        {
            get { return Encoding.UTF8.GetString(ReadBytes("SampleScriptFilter.txt")); }
        }

        private static byte[] ReadBytes(string name)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("EmailParserFrontendApp.Properties.Resources." + name))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
