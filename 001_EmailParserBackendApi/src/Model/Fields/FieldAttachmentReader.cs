/*
 * Reads an email's attachments and turns each selected one into plain text, which becomes a field
 * value. ParseSpecific builds the converter options once, picks attachments with the optional
 * wildcard filter, and saves each one to a temp file. ReadAndConvertFileToText then chooses a
 * conversion by the file's extension and deletes its own scratch files. GetPDFToText decides which
 * pdftotext is used, and that choice also decides which options ParseSpecific writes.
 */
using EmailParserBackendApi.InternalServices;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

namespace EmailParserBackendApi.Model.Fields
{
    [Serializable]
    [DataContract]
    public class FieldAttachmentReader : Field
    {
        /// <summary>
        /// Semicolon-separated wildcard patterns such as "*.pdf;scan?.docx". Each one is matched
        /// case-insensitively against the whole attachment filename, and only when use_file_filter
        /// is true.
        /// </summary>
        [DataMember]
        public string file_filter { get; set; }
        [DataMember]
        public bool use_file_filter { get; set; }
        [DataMember]
        public bool pdf_sort_text_by_position { get; set; }
        /// <summary>
        /// Only read on the Assets-executable path. The Poppler branch never looks at it.
        /// </summary>
        [DataMember]
        public bool pdf_auto_spacing { get; set; } = true;
        /// <summary>
        /// On the Poppler path only "N" or "N-M" (spaces allowed) is turned into options. Any other
        /// text adds no page limits.
        /// </summary>
        [DataMember]
        public string pdf_page_range { get; set; } = "";
        [DataMember]
        public string test_file_checksum { get; set; } = "";
        [DataMember]
        public string test_file_path { get; set; } = "";
        public FieldAttachmentReader() : base()
        {
        }
        /// <summary>
        /// DataContract deserialization does not run constructors or property initializers, so
        /// members missing from stored data arrive as null. This restores the "" defaults, which
        /// matters because ParseSpecific passes pdf_page_range to Regex, and Regex throws on null.
        /// </summary>
        protected override void OnDeserializedSpecific()
        {
            if (pdf_page_range == null)
                pdf_page_range = "";
            if (test_file_checksum == null)
                test_file_checksum = "";
            if (test_file_path == null)
                test_file_path = "";
        }
        protected override FieldParsingResults ParseSpecific(string input_text, MailBee.Mime.AttachmentCollection attachments)
        {
            FieldParsingResults results = new FieldParsingResults();
            results.result_type = FieldParsingResults.ResultType.NoMatches;
            // With no attachments the result is NoMatches and holds no values.
            if (attachments == null || attachments.Count == 0)
            {
                return results;
            }
            // The options are built once and passed unchanged to the converter for every selected
            // attachment.
            string pdf_convert_options = "";
            // Poppler's pdftotext (used where the Assets exe is absent) has no -autospace, and its
            // page range is -f first -l last.
            bool poppler = GetPDFToText() == "pdftotext";
            // -layout keeps text in its positional layout, while -raw keeps content-stream order.
            // Each is followed by a space so that later options stay separate.
            if (pdf_sort_text_by_position)
                pdf_convert_options += "-layout ";
            else
                pdf_convert_options += "-raw ";
            if (poppler)
            {
                // For example, "3-5" adds "-f 3 -l 5", and "4" adds "-f 4 -l 4", because group 3
                // is absent and group 1 is reused as the last page.
                Match page_range = Regex.Match(pdf_page_range, @"^\s*(\d+)\s*(-\s*(\d+))?\s*$");
                if (page_range.Success)
                    pdf_convert_options += "-f " + page_range.Groups[1].Value + " -l " + (page_range.Groups[3].Success ? page_range.Groups[3].Value : page_range.Groups[1].Value);
            }
            else
            {
                if (pdf_auto_spacing)
                    pdf_convert_options += "-autospace on ";
                else
                    pdf_convert_options += "-autospace off ";
                if (Regex.IsMatch(pdf_page_range, @"^(\d Of the +-)*"))
                    pdf_convert_options += "-f " + pdf_page_range;
            }
            foreach (MailBee.Mime.Attachment att in attachments)
            {
                bool include = false;
                // A file is included when filtering is off, when the filter is blank, or when any
                // pattern matches. The first match stops the search.
                if (use_file_filter)
                {
                    if (string.IsNullOrWhiteSpace(file_filter))
                    {
                        include = true;
                    }
                    else
                    {
                        // An empty entry, as from a trailing ";", becomes "^$", which only matches
                        // an empty filename.
                        string[] list = file_filter.Split(new char[] { ';' });
                        include = false;
                        foreach (string filter in list)
                        {
                            Regex exclude_test = new Regex(FilterToRegExp(filter), RegexOptions.IgnoreCase);
                            if (exclude_test.IsMatch(att.Filename))
                            {
                                include = true;
                                break;
                            }
                        }
                    }
                }
                if (include || !use_file_filter)
                {
                    OutputHandler.SendMessage("Scanning attachment: \"" + att.Filename + "\"", OutputHandler.MessageType.general);
                    // GetTempFileName creates a unique zero-byte file. Appending the attachment's
                    // extension gives a fresh path, which ReadAndConvertFileToText dispatches on.
                    // The placeholder is then removed so that no empty file is left behind.
                    string temp_file_1 = Path.GetTempFileName();
                    string temp_file_2 = temp_file_1 + Path.GetExtension(att.Filename);
                    File.Delete(temp_file_1);
                    bool attachment_successfully_exported = att.Save(temp_file_2, true);
                    // Each selected attachment adds exactly one value, with no text ranges.
                    // Unsupported extensions or failed conversions contribute "".
                    results.field_values.Add(new FieldParsingResults.TupleOfCapturedTextAndTextRanges(ReadAndConvertFileToText(temp_file_2, pdf_convert_options), null));
                    // The saved copy is removed once its text has been read.
                    File.Delete(temp_file_2);
                    // The first selected attachment sets SingleMatch, and the second turns it into
                    // MultipleMatches.
                    if (results.result_type == FieldParsingResults.ResultType.SingleMatch)
                    {
                        results.result_type = FieldParsingResults.ResultType.MultipleMatches;
                    }
                    else
                    {
                        results.result_type = FieldParsingResults.ResultType.SingleMatch;
                    }
                }
                else
                {
                    OutputHandler.SendMessage("Skipping attachment: \"" + att.Filename + "\" due to FILE FILTER parameter: " + file_filter, OutputHandler.MessageType.general);
                }
            }
            return results;
        }
        string FilterToRegExp(string filter)
        {
            // For example, "*.pdf" escapes to "\*\.pdf", the \* becomes ".*", and the result is
            // anchored to "^.*\.pdf$". In the same way, "?" becomes "." and matches any single
            // character.
            return "^" + Regex.Escape(filter).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        }
        string ReadAndConvertFileToText(string fname, string pdf_convert_options = "")
        {
            string retval = "";
            try
            {
                // Plain-text formats are returned as stored. A read error is reported, and "" is
                // returned.
                if (Regex.IsMatch(fname, @"\.txt$", RegexOptions.IgnoreCase)
                    || Regex.IsMatch(fname, @"\.xml$", RegexOptions.IgnoreCase)
                    || Regex.IsMatch(fname, @"\.ics$", RegexOptions.IgnoreCase)
                    || Regex.IsMatch(fname, @"\.vcs$", RegexOptions.IgnoreCase))
                {
                    try
                    {
                        retval = File.ReadAllText(fname);
                        return retval;
                    }
                    catch (Exception X)
                    {
                        OutputHandler.SendMessage(X.Message, OutputHandler.MessageType.error);
                        return retval;
                    }
                }
                else if (Regex.IsMatch(fname, @"\.htm$", RegexOptions.IgnoreCase)
                   || Regex.IsMatch(fname, @"\.html$", RegexOptions.IgnoreCase))
                {
                    // pdftotext cannot read HTML: it is converted here.
                    retval = new HtmlToText().Convert(fname);
                    return retval;
                }
                else if (Regex.IsMatch(fname, @"\.pdf$", RegexOptions.IgnoreCase)
                   || Regex.IsMatch(fname, @"\.rtf$", RegexOptions.IgnoreCase)
                   || Regex.IsMatch(fname, @"\.doc$", RegexOptions.IgnoreCase)
                   || Regex.IsMatch(fname, @"\.docx$", RegexOptions.IgnoreCase))
                {
                    // Both are declared outside the try so that the finally block can delete
                    // whatever was created before a failure.
                    string tmpFile = null;
                    string job_id = null;
                    try
                    {
                        job_id = Path.GetTempFileName(); // same ID used for tmp FILES
                        tmpFile = job_id + ".txt";

                        // The arguments are the quoted input path, the quoted output path, and
                        // then the shared options. Quoting keeps temp paths with spaces intact.
                        ProcessStartInfo psi = new ProcessStartInfo(GetPDFToText(), "\"" + fname + "\" \"" + tmpFile + "\" " + pdf_convert_options)
                        {
                            CreateNoWindow = false,
                            WindowStyle = ProcessWindowStyle.Hidden
                        };
                        Process p = Process.Start(psi);
                        // Waiting for exit ensures the output file is complete before it is read.
                        // If the tool writes nothing, ReadAllText throws, and the catch returns
                        // "".
                        p.WaitForExit();

                        retval += (File.ReadAllText(tmpFile).Trim());
                        return retval;
                    }
                    catch (Exception X)
                    {
                        OutputHandler.SendMessage(X.Message, OutputHandler.MessageType.error);
                        return retval;
                    }
                    finally
                    {
                        if (tmpFile != null)
                        {
                            if (File.Exists(tmpFile))
                                File.Delete(tmpFile);
                        }
                        if (job_id != null)
                        {
                            if (File.Exists(job_id))
                                File.Delete(job_id);
                        }
                    }
                }
                // Any other extension yields "", so those attachments still add an empty value.
                return retval;
            }
            catch (Exception X)
            {
                // This outer catch covers the HTML branch and regex or path errors. The error is
                // reported, and the empty or partial text is returned.
                OutputHandler.SendMessage(X.Message, OutputHandler.MessageType.error);
                return retval;
            }

        }
        private string GetPDFToText()
        {
            // The tool is looked up next to the running assembly, in its Assets folder.
            string file = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Assets\\pdftotext.exe";
            if (!File.Exists(file))
            {
                // Elsewhere (Linux) poppler's pdftotext is taken from the PATH.
                return "pdftotext";
            }
            return file;
        }
        public override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
        }
        protected override void DisposeSpecific()
        {
        }
    }
}
