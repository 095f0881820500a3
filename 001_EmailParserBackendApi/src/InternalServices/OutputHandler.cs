/*
 * Collects progress output from email processing into two in-memory histories, one of HTML script
 * snippets for a web client and one of events, and serves them back by history id. SendMessage is
 * the entry point for text: under a lock it drops debug messages unless debug mode is on, writes a
 * timestamped plain-text form (FormatMessage) to the log and, in debug mode, to the console, then
 * stores an HTML form (FormatMessageAsHTML) and returns its history id. SendEvent records events
 * and, for email-start and item-start events, remembers the newest output id at that moment, which
 * GetAllOutputForCurrentEmail and GetLastActionOutput later use to slice the output history.
 * Callers poll GetOutput and GetEvents with an id, and DeleteOldEntriesIfAllowedMemorySizeExceeded
 * trims both histories.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Linq;
using EmailParserBackendApi.Model;

namespace EmailParserBackendApi.InternalServices
{
    /// <summary>
    /// All state is static, so every caller in the process shares one output history and one event
    /// history.
    /// </summary>
    public static class OutputHandler
    {
        // we are dealing with strings here, allocated resources from high
        // threaded requests could lead to memory hog, which is the reason for
        // set delete old entries procedures.

        static OutputList<string> output_items = new OutputList<string>();
        /// <summary>
        /// Holds the events as given; the history ids that AddItem hands back are what SendEvent
        /// returns and what GetEvents filters by.
        /// </summary>
        static OutputList<Event> outputted_events = new OutputList<Event>();

        // syncronises current status messages setting
        static object output_channels_lock = new object();

        /// <summary>
        /// Selects the branch in both FormatMessage and FormatMessageAsHTML; general has no case of
        /// its own and takes the default branch, which reaches the client with the type
        /// 'processing_validation_email'.
        /// </summary>
        public enum MessageType
        {
            debug,
            table_extracted_fields,
            general,
            processing_email_header,
            title,
            start_and_finished,
            error,
            general_fading_background,
        }

        /// <summary>
        /// Gates two things in SendMessage: whether debug messages are kept at all and whether each
        /// formatted message is echoed to the console.
        /// </summary>
        public static bool is_debug_mode_enabled = false;

        // latest event sent that denoted that an email was commencing processing
        static ulong last_processing_email_event_id = 0;
        // latest event sent that denoted that an item within the current email
        // being processed was commencing that needs showing.
        static ulong history_start_item_processing_id = 0;
        // latest event sent that denoted that an item within the current email
        // inbetween these items all messages are returned.
        static ulong last_item_processing_event_id = 0;

        /// <summary>
        /// Only used to turn a message flagged as already HTML encoded back into text for the log
        /// form.
        /// </summary>
        static HtmlToText formatter = new HtmlToText();
        public static ulong SendMessage(string msg, MessageType message_type = MessageType.general, FieldValueList field_value_list = null,
            string [][] value_table = null, // value input may be a table not a fieldvaluelist
            Email email_to_show = null, // a link might be wanted specific to the email being worked.
            int related_item_id = -1, // -1 = none relation will be given.
            string related_item_name = "", // even descriptive information might not be available at the time used.
            bool msg_is_already_html_encoded = false)
        {
            try {
                // A null message is treated as empty, so the formatters below never receive null
                // for msg.
                string filtered_msg = msg ?? "";

                ulong return_id;

                // Holding the lock across log write and AddItem keeps concurrent callers from
                // interleaving, so log order and history id order agree.
                lock (output_channels_lock) { // protects the output channels
                    if (message_type == MessageType.debug && !is_debug_mode_enabled) {
                        // A suppressed debug message returns 0, the same value as a failure, so
                        // callers cannot tell the two apart from the id.
                        return 0; // exit early
                    }

                    // The plain-text form goes to the log; the HTML form built below is what is
                    // stored for the web client.
                    string formatted_text = FormatMessage(filtered_msg, message_type, field_value_list,
                        value_table, email_to_show, related_item_id, related_item_name, msg_is_already_html_encoded);

                    if (is_debug_mode_enabled) {
                        Console.WriteLine(formatted_text);
                    }

                    LogHandler.WriteToLog(formatted_text);

                    string formatted = FormatMessageAsHTML(filtered_msg, message_type, field_value_list,
                        value_table, email_to_show, related_item_id, related_item_name, msg_is_already_html_encoded);
                    // The returned id is the history id of the stored HTML snippet, which a client
                    // can later pass to GetOutput.
                    return_id = output_items.AddItem(formatted);
                }

                return return_id;
            } catch (Exception e) {
                // Any exception from formatting, logging or storing ends here, and the caller only
                // sees 0.
                return 0;
            }
        }

        public static ulong SendEvent(Event update_event)
        {
            try {
                if (update_event.event_extra_info == null) {
                    // When debug mode is on, this adds an output item, so the ids read from
                    // output_items below are that debug message's own id; with debug off nothing
                    // is added and the ids are those of the newest earlier output.
                    ulong debug_output = SendMessage("EventTriggered:" + update_event.event_type.ToString(), MessageType.debug);
                } else {
                    ulong debug_output = SendMessage("EventTriggered:" + update_event.event_type.ToString() + " " + update_event.event_extra_info, MessageType.debug);
                }
                // key to history time also is history id as that is the order of things.
                if (update_event.event_type == EventType.email_processing) {
                    // the item is becoming the next email
                    last_processing_email_event_id = output_items.GetLastHistoryId();
                }
                // The ids shift by one step: the previous item's start id becomes the history
                // start and the current item's id becomes the new end marker. For example, after
                // two item_is_running events at output ids 40 and 55,
                // history_start_item_processing_id is 40 and last_item_processing_event_id is 55.
                if (update_event.event_type == EventType.item_is_running) {
                    history_start_item_processing_id = last_item_processing_event_id;
                    last_item_processing_event_id = output_items.GetLastHistoryId();
                }
                // we have all history of events and send only the events that the user needs to know about to the output
                return outputted_events.AddItem(update_event);
            }
            catch (Exception e) {
                // A failure here also skips adding the event, and the caller gets 0 instead of a
                // history id.
                return 0; // an event couldn't be sent out but this wont happen usually
            }
        }

        // gets all history of output process messages since the history id.
        public static IEnumerable<Tuple<ulong, string>> GetOutput(ulong history_id)
        {
            return output_items.GetItemsFrom(history_id);
        }

        // gets all history of events.
        public static IEnumerable<Tuple<ulong, Event>> GetEvents(ulong history_id)
        {
            return outputted_events.GetItemsFrom(history_id);
        }

        /// <summary>
        /// Gives a client a starting id for GetEvents without fetching the whole history.
        /// </summary>
        public static ulong GetLastKnownEventId()
        {
            return outputted_events.GetLastHistoryId();
        }

        /// <summary>
        /// Gives a client a starting id for GetOutput without fetching the whole history.
        /// </summary>
        public static ulong GetLastKnownOutputId()
        {
            return output_items.GetLastHistoryId();
        }

        /// <summary>
        /// Builds the log form: one text string with a timestamp div in front of it and in front of
        /// each further CRLF-separated line.
        /// </summary>
        static string FormatMessage(string msg, MessageType message_type = MessageType.general, FieldValueList field_value_list = null,
            string [][] value_table = null, Email email_to_show = null, int related_item_id = -1, string related_item_name = "",
            bool msg_is_already_html_encoded = false)
        {
            var msg_decoded = msg;

            if (msg_is_already_html_encoded) {
                // An HTML-flagged message is converted to text so the log does not carry markup
                // from the message itself.
                msg_decoded = formatter.ConvertHtml(msg);
            }

            switch (message_type) {
                case MessageType.title:
                {
                    return AppendDateTime(msg_decoded);
                }
                case MessageType.error:
                {
                    return AppendDateTime(msg_decoded);
                }
                case MessageType.general_fading_background:
                {
                    return AppendDateTime(msg_decoded);
                }
                case MessageType.processing_email_header:
                {
                    return AppendDateTime(msg_decoded);
                }
                // Here the message text is ignored and the log line is built from the field list,
                // or failing that from the table; the field list wins if both are given.
                case MessageType.table_extracted_fields:
                {
                    if (field_value_list != null) {
                        return AppendDateTime(TableFormatFieldValueList(field_value_list, email_to_show));
                    } else if (value_table != null) {
                        return AppendDateTime(TableFormat(value_table));
                    }
                    // With neither a field list nor a table, an empty string is still written to
                    // the log.
                    return
                        "";
                }
                case MessageType.start_and_finished:
                {
                    return AppendDateTime(msg_decoded);
                }
                case MessageType.debug:
                {
                    return AppendDateTime(msg_decoded);
                }
                default:
                {
                    return AppendDateTime(msg_decoded);
                }
            }
        }

        /// <summary>
        /// Builds a prefix div holding the current time and places it before the message and after
        /// every CRLF. For example, "a\r\nb" becomes prefix + "a\r\n" + prefix + "b", with the same
        /// time in both prefixes. A lone "\n" gets no prefix.
        /// </summary>
        static string AppendDateTime(string msg)
        {
            // the reason why the msg is in a div is so that we can append the time of
            // a message after the last character of the message.
            string dt_str = "<div class='msgtxt'>";
            dt_str = dt_str + DateTime.Now.ToString("[dd-MM-yy HH:mm:ss.fff]:") + "</div>";

            return dt_str + msg.Replace("\r\n", "\r\n" + dt_str);
        }

        /// <summary>
        /// Same as AppendDateTime but with the class 'curmsgtxt' and splitting on "&lt;br&gt;" tags
        /// instead of CRLF, since its input is HTML.
        /// </summary>
        static string AppendDateTimeProcessing(string msg)
        {
            // the reason why the msg is in a div is so that we can append the time of
            // a message after the last character of the message.
            string dt_str = "<div class='curmsgtxt'>";
            dt_str = dt_str + DateTime.Now.ToString("[dd-MM-yy HH:mm:ss.fff]:") + "</div>";

            return dt_str + msg.Replace("<br>", "<br>" + dt_str);
        }

        /// <summary>
        /// Builds the client form: one script tag calling add_item with a 'type' and a
        /// single-quoted 'content' string, or update_results script tags for tables. Text is HTML
        /// encoded with CRLF and LF turned into &lt;br&gt; unless the caller says it is already
        /// HTML, and then passed through JsStringEncode so it fits inside the quoted literal.
        /// </summary>
        static string FormatMessageAsHTML(string msg,
            MessageType message_type = MessageType.general, // display colour scheme and type
            FieldValueList field_value_list = null, string [][] value_table = null, // value input may be a table not a fieldvaluelist
            Email email_to_show = null, // a link might be wanted specific to the email being worked.
            int related_item_id = -1, // -1 = none relation will be given.
            string related_item_name = "", // even descriptive information might not be available at the time used,
            bool msg_is_already_html_encoded = false)
        {
            // the html client side interpret the message always have a 'type' attribute
            // we use this to display a different string.
            string html = "";
            string filtered_msg = ""; // filtered or encoded message

            switch (message_type) {
                case MessageType.title:
                {
                    // Only the unencoded path adds the related-item link. An HTML-flagged title is
                    // sent as it is, with no anchor and no use of related_item_id or
                    // related_item_name.
                    if (!msg_is_already_html_encoded) {
                        filtered_msg = WebUtility.HtmlEncode(msg)
                            .Replace("\r\n", "<br>").Replace("\n", "<br>")
                            + " <a class=\"related_item\" data-item-id=\"" + related_item_id.ToString() + "\">"
                            + WebUtility.HtmlEncode(related_item_name)
                                .Replace("\r\n", "<br>").Replace("\n", "<br>")
                            + "</a>";
                    } else {
                        filtered_msg = msg;
                    }
                    html = html + "<script type = 'text/javascript'>add_item({ 'type' : 'title'"
                        + ", 'content' : '" + JsStringEncode(filtered_msg) + "'}); </script>";
                }
                break;
                case MessageType.error:
                {
                    if (!msg_is_already_html_encoded) {
                        filtered_msg = WebUtility.HtmlEncode(msg)
                            .Replace("\r\n", "<br>").Replace("\n", "<br>");
                    } else {
                        filtered_msg = msg;
                    }
                    html = html + "<script type = 'text/javascript'>add_item({ 'type' : 'error'"
                        + ", 'content' : '" + JsStringEncode(filtered_msg) + "'}); </script>";
                }
                break;
                // Unlike the other text types, newlines are not turned into <br> here;
                // JsStringEncode later turns them into \n escapes inside the literal.
                case MessageType.general_fading_background:
                {
                    if (!msg_is_already_html_encoded) {
                        filtered_msg = WebUtility.HtmlEncode(msg);
                    } else {
                        filtered_msg = msg;
                    }
                    html = html + "<script type = 'text/javascript'>add_item({ 'type' : 'general_fading_background'"
                        + ", 'content' : '" + JsStringEncode(filtered_msg) + "'}); </script>";
                }
                break;
                case MessageType.processing_email_header:
                {
                    // Without an email, this type produces an empty string, so nothing is sent to
                    // the client, though the log line is still written.
                    if (email_to_show != null) {
                        if (!msg_is_already_html_encoded) {
                            filtered_msg = WebUtility.HtmlEncode(msg);
                        } else {
                            filtered_msg = msg;
                        }
                        html = html + "<script type = 'text/javascript'>add_item({ 'type' : 'processing_email_header'"
                            + ", 'content' : '" + JsStringEncode(filtered_msg) + "'}); </script>";
                    }
                }
                break;
                case MessageType.table_extracted_fields:
                {
                    // Both blocks are appended when both inputs are given, giving two
                    // update_results scripts in one stored item.
                    if (field_value_list != null) {
                        html += ResultsInHTML(field_value_list, email_to_show);
                    }
                    if (value_table != null) {
                        html += TableInHTML(value_table);
                    }
                }
                break;
                case MessageType.start_and_finished:
                {
                    if (!msg_is_already_html_encoded) {
                        filtered_msg = WebUtility.HtmlEncode(msg)
                            .Replace("\r\n", "<br>").Replace("\n", "<br>");
                    } else {
                        filtered_msg = msg;
                    }
                    html = html + "<script type = 'text/javascript'>add_item({ 'type' : 'start_and_finished'"
                        + ", 'content' : '" + JsStringEncode(filtered_msg) + "'}); </script>";
                }
                break;
                case MessageType.debug:
                {
                    if (!msg_is_already_html_encoded) {
                        filtered_msg = WebUtility.HtmlEncode(msg)
                            .Replace("\r\n", "<br>").Replace("\n", "<br>");
                    } else {
                        filtered_msg = msg;
                    }
                    html = html + "<script type = 'text/javascript'>add_item({ 'type' : 'debug'"
                        + ", 'content' : '" + JsStringEncode(AppendDateTimeProcessing(WebUtility.HtmlEncode(filtered_msg))) + "'}); </script>";
                }
                break;
                default:
                {
                    if (!msg_is_already_html_encoded) {
                        filtered_msg = WebUtility.HtmlEncode(msg)
                            .Replace("\r\n", "<br>").Replace("\n", "<br>");
                    } else {
                        filtered_msg = msg;
                    }
                    // Every type without its own case lands here, and the client receives it as
                    // 'processing_validation_email'.
                    html = html + "<script type = 'text/javascript'>add_item({ 'type' : 'processing_validation_email'"
                        + ", 'content' : '" + JsStringEncode(filtered_msg) + "'}); </script>";
                }
                break;
            }
            return html;
        }

        // escapes a value for use inside a quoted javascript string within a script block.
        static string JsStringEncode(string value)
        {
            var sb = new StringBuilder(value.Length);
            foreach (char c in value) {
                switch (c) {
                    case '\\': sb.Append("\\\\"); break;
                    case '\'': sb.Append("\\'"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '<': sb.Append("\\u003c"); break;
                    case '>': sb.Append("\\u003e"); break;
                    case '\u2028': sb.Append("\\u2028"); break;
                    case '\u2029': sb.Append("\\u2029"); break;
                    default:
                        if (c < ' ') {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        } else {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Emits an update_results script whose rows are HTML table rows, one per value, with the
        /// field name shown only on a field's first row.
        /// </summary>
        static string ResultsInHTML(FieldValueList field_value_list, Email email_to_show)
        {
            //
            // Sets the latest outputted results array value.
            //

            string text1 = "<script type='text/javascript'>update_results({'results': [{ 'name' : 'Extracted fields'";
            string text2 = "}]}); </script>";

            string text3 = "<td class=\"field_name\">";
            string text4 = "</td>";
            string text5 = "<td class=\"field_value\">";
            string text7 = "</td>";

            System.Text.StringBuilder outputted_results_str_builder = new System.Text.StringBuilder();

            outputted_results_str_builder.Append(text1);

            foreach (string field_name in field_value_list.GetFieldNames()) {
                var field_value = field_value_list.GetValues(field_name);
                // email_to_show and its UID field are read for every field name, so a null email
                // with a non-empty list throws, and SendMessage then returns 0.
                string field_value_download_link = " href=\"/Output/" + email_to_show.associated_email_source_id.ToString()
                    + "?email_guid=" + Uri.EscapeDataString(email_to_show.fields.GetValue(Email.UID_FIELD))
                    + "&field_name=" + Uri.EscapeDataString(field_name) + "\" download";

                for (int i = 0; i < field_value.Count(); i += 1) {
                    outputted_results_str_builder.Append("<tr>");
                    if (i == 0) {
                        // The field name is a download link only when the email has a positive
                        // source id; otherwise it is plain encoded text.
                        if (email_to_show.associated_email_source_id > 0) {
                            outputted_results_str_builder.Append(text3 + "<a" + field_value_download_link + ">" +
                                WebUtility.HtmlEncode(field_name) + "</a>" + text4);
                        } else {
                            outputted_results_str_builder.Append(text3 + WebUtility.HtmlEncode(field_name) +
                                text4);
                        }
                    } else {
                        outputted_results_str_builder.Append(text3 + "&nbsp;" + text4);
                    }
                    outputted_results_str_builder.Append(text5);
                    if (field_value[i].Length == 0) {
                        outputted_results_str_builder.Append("<em>empty ...</em>");
                    } else if (field_value[i].Length > 200) {
                        outputted_results_str_builder.Append(WebUtility.HtmlEncode(field_value[i].Substring(0, 199)) + "<br>...");
                    } else {
                        outputted_results_str_builder.Append(WebUtility.HtmlEncode(field_value[i]));
                    }
                    outputted_results_str_builder.Append(text7);
                    outputted_results_str_builder.Append("</tr>");
                    // The check runs after the row is written, so the loop stops after index 101,
                    // i.e. 102 rows, and then adds a row that links to downloading all of the
                    // field's values.
                    if (i > 100) {
                        outputted_results_str_builder.Append("<tr><td colspan=\"2\">For File: <a" + field_value_download_link
                            + ">download all values</a></td></tr>");
                        break;
                    }
                }
            }

            outputted_results_str_builder.Append(text2);

            // Raw newlines left inside values are removed so the script stays on one line;
            // HtmlEncode does not encode them.
            outputted_results_str_builder = outputted_results_str_builder
                .Replace("\r\n", string.Empty).Replace("\n", string.Empty);

            return outputted_results_str_builder.ToString();
        }

        /// <summary>
        /// Same row layout as ResultsInHTML but for a jagged string table: one row per outer array,
        /// one cell per inner value, with no cap on rows.
        /// </summary>
        static string TableInHTML(string[][] value_table)
        {
            // show the probably rectangular table thats passed in for value_table.

            // used for debug generally when for example something like a mailbaginfo table.

            //
            // Sets the latest outputted results array value.
            //

            if (value_table == null) {
                return "";
            }

            string text1 = "<script type='text/javascript'>update_results({'results': [{ 'name' : 'data in array'";
            string text2 = "}]}); </script>";

            string text3 = "<td class=\"table_value\">";
            string text4 = "</td>";

            System.Text.StringBuilder outputted_results_str_builder = new System.Text.StringBuilder();

            outputted_results_str_builder.Append(text1);

            for (int i = 0; i < value_table.Length; i++) {
                outputted_results_str_builder.Append("<tr>");
                for (int j = 0; j < value_table[i].Length; j++) {
                    outputted_results_str_builder.Append(text3);
                    // A null cell throws on Length here; the exception is caught in SendMessage.
                    if (value_table[i][j].Length == 0) {
                        outputted_results_str_builder.Append("<em>empty</em>");
                    } else if (value_table[i][j].Length > 200) {
                        outputted_results_str_builder.Append(WebUtility.HtmlEncode(value_table[i][j].Substring(0, 199)) + "<br>...");
                    } else {
                        outputted_results_str_builder.Append(WebUtility.HtmlEncode(value_table[i][j]));
                    }
                    outputted_results_str_builder.Append(text4);
                }
                outputted_results_str_builder.Append("</tr>");
            }

            outputted_results_str_builder.Append(text2);

            outputted_results_str_builder = outputted_results_str_builder
                .Replace("\r\n", "").Replace("\n", "");

            return outputted_results_str_builder.ToString();
        }

        /// <summary>
        /// Log form of a field list: each value becomes "name: value", with the same 200 and 101
        /// limits as ResultsInHTML.
        /// </summary>
        static string TableFormatFieldValueList(FieldValueList field_value_list, Email email_to_show)
        {
            //
            // Sets the latest outputted results array value.
            //

            System.Text.StringBuilder outputted_results_str_builder = new System.Text.StringBuilder();

            foreach (string field_name in field_value_list.GetFieldNames()) {
                var field_value = field_value_list.GetValues(field_name);

                for (int i = 0; i < field_value.Count(); i += 1) {
                    if (field_value[i].Length == 0) {
                        outputted_results_str_builder.Append(field_name + @": <empty>");
                    } else if (field_value[i].Length > 200) {
                        outputted_results_str_builder.Append(field_name + @": " + field_value[i].Substring(0, 199) + "... (truncated)");
                    } else {
                        // Only values of 1 to 200 characters are followed by CRLF, and
                        // AppendDateTime inserts a new timestamp only at a CRLF.
                        outputted_results_str_builder.Append(field_name + @": " + field_value[i] + "\r\n");
                    }
                    if (i > 100) {
                        outputted_results_str_builder.Append("...");
                        break;
                    }
                }
            }
            outputted_results_str_builder.Append("");

            return outputted_results_str_builder.ToString();
        }

        /// <summary>
        /// Log form of a table; cells are joined with no separator between cells or rows, and the
        /// same 200-character cut applies.
        /// </summary>
        static string TableFormat(string[][] value_table)
        {
            // used for debug generally when for example something like a mailbaginfo table.

            if (value_table == null) {
                return "";
            }

            System.Text.StringBuilder outputted_results_str_builder = new System.Text.StringBuilder();

            for (int i = 0; i < value_table.Length; i++) {
                for (int j = 0; j < value_table[i].Length; j++) {
                    if (value_table[i][j].Length == 0) {
                        outputted_results_str_builder.Append("<empty>");
                    } else if (value_table[i][j].Length > 200) {
                        outputted_results_str_builder.Append(value_table[i][j].Substring(0, 199) + "... (truncated)");
                    } else {
                        outputted_results_str_builder.Append(value_table[i][j]);
                    }
                }
            }

            return outputted_results_str_builder.ToString();
        }

        /// <summary>
        /// Returns the stored HTML from the previous item's start marker up to and including the
        /// current item's start marker. With ids 40 and 55 from SendEvent, it joins the items from
        /// 40 through 55. It returns "" before a second item_is_running event, because the start id
        /// is still 0 then.
        /// </summary>
        public static string GetLastActionOutput()
        // output of the last action
        {
            try {
                if (history_start_item_processing_id <= 0) {
                    return "";
                }
                var subset = output_items.GetItemsFrom(history_start_item_processing_id).ToList();

                // If the end marker is no longer in the returned items, for example after old
                // entries were deleted, nothing is returned rather than a partial slice.
                if (subset.Count == 0 || !subset.Exists(L => L.Item1 == last_item_processing_event_id)) {
                    // no action was carried out/ no need to show action
                    return "";
                }

                var sb = new StringBuilder();

                foreach (var i in subset) {
                    sb.Append(i.Item2);
                    // Stops at the end marker so that output written after the current item
                    // started is left out.
                    if (i.Item1 == last_item_processing_event_id) { // last item processing event added
                        return sb.ToString();
                        // return fully formatted messages so far
                    }
                }

                return sb.ToString();
            }
            catch {
                return "";
            }
        }

        /// <summary>
        /// Joins all stored HTML items from the current email's start marker onward with newlines;
        /// it returns "" when no email_processing event has been seen.
        /// </summary>
        public static string GetAllOutputForCurrentEmail() {
            // all output for the last email
            try {
                if (last_processing_email_event_id <= 0) {
                    return "";
                }

                // Aggregate throws on an empty sequence, and the catch below turns that case into
                // an empty string.
                return output_items.GetItemsFrom(last_processing_email_event_id).Select(L => L.Item2)
                    .Aggregate((L, A) => L + Environment.NewLine + A);
            }
            catch {
                return "";
            }
        }

        /// <summary>
        /// Clears both histories; any exception is swallowed and the method returns normally.
        /// </summary>
        public static void DebugClearHistory()
        {
            try {
                output_items.DebugClear();
                outputted_events.DebugClear();
            }
            catch {
            }
        }

        /// <summary>
        /// Each list applies its own size check; this only triggers both, events first.
        /// </summary>
        public static void DeleteOldEntriesIfAllowedMemorySizeExceeded() {
            outputted_events.DeleteOldEntriesIfAllowedMemorySizeExceeded();
            output_items.DeleteOldEntriesIfAllowedMemorySizeExceeded();
        }
    }
}
