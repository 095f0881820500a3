/*
 * Saves the current email's attachments into a folder given as a template, filled with field
 * values stripped of characters not allowed in file names and then with environment variables
 * expanded. Semicolon-separated wildcard filters pick the attachments, each at most once.
 * save_attachment_as decides each file name and if_already_exists what happens when that file is
 * already on disk. Each saved path is added as ep_saved_attachments to the email's fields, where
 * later actions can read it, and shown in a summary table.
 */
using MailBee.Mime;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace EmailParserBackendApi.Model.Actions
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class ActionAttachmentSaver : Action
    {
        /// <summary>
        /// overwrite lets the save replace the file, add_consecutive_number picks the first free
        /// name with _1, _2 and so on, and keep_existing_file skips the attachment, which then adds
        /// no field value.
        /// </summary>
        public enum IfAlreadyExists
        {
            overwrite,
            add_consecutive_number,
            keep_existing_file
        }

        /// <summary>
        /// Read by negotiate_how_file_name_to_be_saved; the three options that use text take it
        /// from save_attachment_as_text with placeholders filled.
        /// </summary>
        public enum SaveAttachmentAs
        {
            the_original_file_name,
            the_following_file_name,
            the_original_file_name_apppending_this_text,
            the_original_file_name_appending_email_date_and_time,
            the_original_file_name_prepending_this_text
        }

        /// <summary>
        /// Strings start empty rather than null so the template and filter code never sees null.
        /// </summary>
        public ActionAttachmentSaver()
        {
            save_email_attachments_to = "";
            attachment_filter = "";
            save_attachment_as_text = "";
            save_attachment_as = SaveAttachmentAs.the_original_file_name;
            if_already_exists = IfAlreadyExists.overwrite;
        }

        [System.Runtime.Serialization.DataMember] public SaveAttachmentAs save_attachment_as { get; set; }

        /// <summary>
        /// For the_following_file_name it is the whole name, so it must carry any extension, as in
        /// "[[field]].pdf"; for append and prepend it is joined to the name without its extension.
        /// </summary>
        [System.Runtime.Serialization.DataMember] public string save_attachment_as_text { get; set; }

        [System.Runtime.Serialization.DataMember] public IfAlreadyExists if_already_exists { get; set; }

        [System.Runtime.Serialization.DataMember] public string save_email_attachments_to { get; set; }

        /// <summary>
        /// Semicolon-separated wildcards such as "*.pdf;inv??.xls"; empty or blank means every
        /// attachment.
        /// </summary>
        [System.Runtime.Serialization.DataMember] public string attachment_filter { get; set; }

        protected override void RunSpecific()
        {
            // This error is logged by Action.Run and nothing is saved.
            if (string.IsNullOrWhiteSpace(save_email_attachments_to)) throw new Exception("At least one of the input parameters is null!");
            // Placeholders are filled from folder-safe copies of the field values, then variables
            // such as %TEMP% are expanded, then trailing backslashes are trimmed so the later join
            // with "\" adds exactly one. For example "C:\Out\[[x]]\" with x = "a:b" gives
            // "C:\Out\ab".
            string save_to = System.Environment.ExpandEnvironmentVariables(
                ReplacePlaceHoldersWithFieldValues(save_email_attachments_to, get_field_values_as_folder_names(InternalServices.EmailProcessor.email_being_processed.fields))).TrimEnd('\\');
            // CreateDirectory creates every missing level of the path.
            if (!Directory.Exists(save_to))
            {
                DirectoryInfo directory_info = Directory.CreateDirectory(save_to);
            } //create path, if doesn't exists

            if (InternalServices.EmailProcessor.email_being_processed.mailbee_email.Attachments.Count == 0)
            {
                InternalServices.OutputHandler.SendMessage("The email doesn't have attachments.", InternalServices.OutputHandler.MessageType.general);
            }
            else
            {
                string filter;
                if (string.IsNullOrWhiteSpace(attachment_filter)) filter = "*";
                else filter = attachment_filter;
                var array_of_filters = filter.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                var attachments_to_save = new System.Collections.Generic.List<Attachment>();
                // Filters apply in order and an attachment already picked is not added again, so
                // "*.pdf;a*" on a.pdf, b.pdf and a.txt picks a.pdf, b.pdf, then a.txt.
                foreach (var f in array_of_filters)
                {
                    Regex reg_ex = new Regex(negotiate_asterisk_and_questionmark(f), RegexOptions.IgnoreCase);
                    foreach (Attachment attachment in InternalServices.EmailProcessor.email_being_processed.mailbee_email.Attachments)
                    {
                        if (!attachments_to_save.Exists(L => L == attachment))
                        {
                            //testing isMatch() scheme, bcs html inline attachments often have strange name, differing from its content-id
                            if (reg_ex.IsMatch(attachment.Filename)) attachments_to_save.Add(attachment);
                        }
                    }
                }
                // The run goes on; with nothing to save, the loop below does nothing and no
                // summary is shown.
                if (attachments_to_save.Count == 0)
                {
                    InternalServices.OutputHandler.SendMessage("The filter didn't match with any files: " + attachment_filter, InternalServices.OutputHandler.MessageType.general);
                }

                FieldValueList extracted_save_as = new FieldValueList();
                foreach (var attachment in attachments_to_save)
                {
                    var save_as = negotiate_how_file_name_to_be_saved(attachment.Filename, this.save_attachment_as, this.save_attachment_as_text);
                    string file_to_be_saved = save_to + @"\" + save_as;
                    // With overwrite nothing changes here and the save call below replaces the
                    // file.
                    if (File.Exists(file_to_be_saved))
                    {
                        switch (if_already_exists)
                        {
                            case IfAlreadyExists.overwrite:
                                break;
                            case IfAlreadyExists.add_consecutive_number:
                                file_to_be_saved = get_number_to_add_to_already_existing_same_file_name(file_to_be_saved);
                                // save_as follows the numbered path so the log names the file
                                // actually written.
                                save_as = Path.GetFileName(file_to_be_saved);
                                break;
                            case IfAlreadyExists.keep_existing_file:
                                InternalServices.OutputHandler.SendMessage("File " + save_as + " already exists. Keeping existing file.", InternalServices.OutputHandler.MessageType.general);
                                continue;

                        }
                    }

                    //log message
                    if (save_as.Equals(attachment.Filename))
                    {
                        InternalServices.OutputHandler.SendMessage("Saving attachment as " + attachment.Filename, InternalServices.OutputHandler.MessageType.general);
                    }
                    else
                    {
                        InternalServices.OutputHandler.SendMessage("Saving attachment " + attachment.Filename + " as " + save_as, InternalServices.OutputHandler.MessageType.general);
                    }

                    // The path the attachment reports in SavedAs goes into the email's fields, for
                    // later actions, and into a local list used only for the summary.
                    bool result = attachment.Save(file_to_be_saved, true);
                    InternalServices.EmailProcessor.email_being_processed.fields.AddValue(ExtractedFields.FieldName.ep_saved_attachments, attachment.SavedAs);
                    extracted_save_as.AddValue(ExtractedFields.FieldName.ep_saved_attachments, attachment.SavedAs);
                }
                // True only when at least one attachment was saved in this run.
                if (extracted_save_as.GetFieldNames().Count > 0)
                {
                    InternalServices.OutputHandler.SendMessage("", InternalServices.OutputHandler.MessageType.general);
                    InternalServices.OutputHandler.SendMessage("Saved these attachments:", InternalServices.OutputHandler.MessageType.general);
                    InternalServices.OutputHandler.SendMessage("", InternalServices.OutputHandler.MessageType.table_extracted_fields, extracted_save_as, null, InternalServices.EmailProcessor.email_being_processed);
                }
            }
        }

        /// <summary>
        /// Copies every value of every field with characters invalid in file names removed, so it
        /// can serve as a folder name; null values stay null and so leave their placeholder
        /// unreplaced.
        /// </summary>
        internal static FieldValueList get_field_values_as_folder_names(FieldValueList fields)
        {
            var result = new FieldValueList();
            var invalid_chars = Path.GetInvalidFileNameChars();
            foreach (string field_name in fields.GetFieldNames())
            {
                foreach (string value in fields.GetValues(field_name))
                {
                    string folder_name = value;
                    if (folder_name != null)
                    {
                        folder_name = new string(folder_name.Where(c => !invalid_chars.Contains(c)).ToArray());
                        // A value of only dots inside surrounding spaces, such as " .. ", becomes
                        // empty rather than a folder named by dots.
                        if (folder_name.Trim().Trim('.').Length == 0) folder_name = "";
                    }
                    result.AddValue(field_name, folder_name);
                }
            }
            return result;
        }

        /// <summary>
        /// Turns a wildcard into an anchored regex, used with IgnoreCase: "inv?.pdf" gives
        /// "^inv.\.pdf$", so "INV1.pdf" matches but "xinv1.pdf" does not.
        /// </summary>
        private string negotiate_asterisk_and_questionmark(string str)
        {
            return "^" + Regex.Escape(str).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        }


        /// <summary>
        /// Loops until it finds a path that does not exist on disk, numbering only the file name:
        /// invoice gives invoice_1, a.pdf gives a_2.pdf when a_1.pdf exists.
        /// </summary>
        private string get_number_to_add_to_already_existing_same_file_name(string path)
        {
            string extension = Path.GetExtension(path);
            // The stem is cut once from the original path, so each try replaces the previous
            // number rather than stacking it: a_1.pdf then a_2.pdf, never a_1_2.pdf.
            string path_without_extension = path.Substring(0, path.Length - extension.Length);
            int i = 0;
            // If path has extension then insert the number before the extension and return.            
            // If path does not have extension then just append the number and return.
            while (File.Exists(path))
            {
                path = path_without_extension + "_" + (++i).ToString() + extension;
            }
            return path;
        }

        private string get_number_to_add_to_already_existing_same_file_name(string path, System.Collections.Generic.List<string> same_filenames_already_existing)
        {
            string extension = Path.GetExtension(path);
            int i = 0;
            // If path has extension then insert the number before the extension and return.            
            // If path does not have extension then just append the number and return.
            while (same_filenames_already_existing.Exists(L => L.Equals(path, StringComparison.OrdinalIgnoreCase)))
            {
                if (i == 0)
                {
                    path = path.Replace(extension, "_" + (++i).ToString() + extension);
                }
                else
                {
                    path = path.Replace("_" + i.ToString() + extension, "_" + (++i).ToString() + extension);
                }
            }
            return path;
        }

        /// <summary>
        /// Builds the name for the chosen mode, then strips \ / | : ? * &lt; &gt; and &amp; from
        /// the whole result, so "a:b?.pdf" becomes "ab.pdf"; the default case returns the name
        /// without that stripping.
        /// </summary>
        private string negotiate_how_file_name_to_be_saved(string filename, SaveAttachmentAs how_to_save, string save_as_text)
        {
            string final;
            switch (how_to_save)
            {
                case SaveAttachmentAs.the_original_file_name:
                    final = filename;
                    break;
                case SaveAttachmentAs.the_following_file_name:
                    // Unlike the folder path, this uses the raw field values; the stripping at the
                    // end removes path separators from them.
                    final = ReplacePlaceHoldersWithFieldValues(save_as_text, InternalServices.EmailProcessor.email_being_processed.fields);
                    break;
                case SaveAttachmentAs.the_original_file_name_appending_email_date_and_time:
                    var filename_wo_extension = Path.GetFileNameWithoutExtension(filename);
                    var extension = Path.GetExtension(filename);
                    // The email date field loses spaces, underscores and hyphens here, and any
                    // colons are removed by the stripping at the end.
                    var datetime_stamp = InternalServices.EmailProcessor.email_being_processed.fields.GetValue(ExtractedFields.FieldName.ep_email_datetime).Replace(" ", "").Replace("_", "").Replace("-", "");
                    final = filename_wo_extension + "_" + datetime_stamp + extension;
                    break;
                case SaveAttachmentAs.the_original_file_name_apppending_this_text:
                    filename_wo_extension = Path.GetFileNameWithoutExtension(filename);
                    extension = Path.GetExtension(filename);
                    var supplied_text = ReplacePlaceHoldersWithFieldValues(save_as_text, InternalServices.EmailProcessor.email_being_processed.fields);
                    final = filename_wo_extension + supplied_text + extension;
                    break;
                case SaveAttachmentAs.the_original_file_name_prepending_this_text:
                    filename_wo_extension = Path.GetFileNameWithoutExtension(filename);
                    extension = Path.GetExtension(filename);
                    supplied_text = ReplacePlaceHoldersWithFieldValues(save_as_text, InternalServices.EmailProcessor.email_being_processed.fields);
                    final = supplied_text + filename_wo_extension + extension;
                    break;
                default:
                    return filename;
            }
            var re = new System.Text.RegularExpressions.Regex(@"[\\\/\|\:\?\*\<\>&]+");

            final = re.Replace(final, "");
            return final;
        }

        /// <summary>
        /// Lists the one field that RunSpecific adds to the email.
        /// </summary>
        public override System.Collections.Generic.List<string> ActionGetAddedFields()
        {
            var lf = new System.Collections.Generic.List<string>();
            lf.Add(ExtractedFields.FieldName.ep_saved_attachments);
            return lf;
        }

        /// <summary>
        /// DataContractSerializer does not run the constructor, so missing strings are set to empty
        /// here as the constructor would.
        /// </summary>
        protected override void OnDeserializedSpecific()
        {
            if (save_email_attachments_to == null) save_email_attachments_to = "";
            if (attachment_filter == null) attachment_filter = "";
            if (save_attachment_as_text == null) save_attachment_as_text = "";
        }

        /// <summary>
        /// Keeps no state between emails or batches and holds nothing to release, so these hooks
        /// are empty.
        /// </summary>
        public override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
        }

        public override void OnFinishedProcessingAnEmailSpecific()
        {
        }

        protected override void DisposeSpecific()
        {
        }
    }
}
