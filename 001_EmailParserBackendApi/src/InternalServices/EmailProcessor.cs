/*
 * Runs one email through the items attached to its email source and records the results.
 * ProcessEmail first stores the email, then shows a header and the extracted fields, and checks
 * the license. It then runs filters, then parsers, then actions. A finally block stores all output
 * produced since the start, tells every item that processing finished, and sends the closing
 * events. RunFilters, RunParsers and RunActionsFeededByEmailSourcesFiltersOrParsers read the
 * static email_being_processed, so it must be set before they are called. Parsers and actions also
 * read the has_been_run and email_has_passed_the_filter flags that filters set, so filters must
 * run first. IsIdle reads a busy flag and a finish time that are shared under one lock.
 */
using MailBee.Mime;
using System;
using System.Collections.Generic;
using System.Globalization;
using EmailParserBackendApi.Model;
using System.Linq;
using EmailParserBackendApi.Model.Filters;
using EmailParserBackendApi.Model.Parsers;
using EmailParserBackendApi.Model.Actions;
using EmailParserBackendApi.Model.Fields;
using EmailParserBackendApi.Services.Utils;
using System.Threading;
using EmailParserBackendApi.Services;
using EmailParserBackendApi.Services.FileIO;
using EmailParserBackendApi.Model.Sources;
using EmailParserBackendApi.InternalServices.CredentialProvidersServices;
using Action = EmailParserBackendApi.Model.Actions.Action;

namespace EmailParserBackendApi.InternalServices
{
    /// <summary>
    /// Only one email must be processed at a time.
    /// <para>Processes one email by running filters, parsers and actions of its email source.</para>
    /// </summary>
    public static class EmailProcessor
    {
        /// <summary>
        /// The email currently in the pipeline. The Run methods take its associated_email_source_id
        /// to find the source, filters, parsers and actions that apply. It is set back to null when
        /// processing ends, both in the early failure path and in the finally block.
        /// </summary>
        public static Email email_being_processed = null;

        /// <summary>
        /// Guards _processing_email and the finish time together, so IsIdle never sees one updated
        /// without the other.
        /// </summary>
        private static object _exclusiveLock = new object();
        private static bool _processing_email = false;

        /// <summary>
        /// Set whenever processing ends, on success or failure. IsIdle keeps reporting busy for
        /// five seconds after it. MinValue lets IsIdle return true before any email has been
        /// processed.
        /// </summary>
        private static DateTime _time_emailparser_has_finished_its_activity = DateTime.MinValue;

        /// <summary>
        /// Runs filters, parsers and actions of the given email source on the given email and stores the processing output.
        /// </summary>
        /// <param name="email_source"></param>
        /// <param name="email_to_process"></param>
        /// <param name="email_uid"></param>
        public static void ProcessEmail(Source email_source, Email email_to_process, string email_uid)
        {
            lock (_exclusiveLock)
            {
                // Marks the processor busy before any other work, so IsIdle returns false for the
                // whole run.
                _processing_email = true;
            }

            // Output messages with ids after this one belong to this email. Both failure and
            // finish paths pass it to GetOutput to collect them as the stored output content.
            ulong id_of_last_known_output_message = OutputHandler.GetLastKnownOutputId();

            email_being_processed = email_to_process;

            try
            {
                // Remove extra field value.
                email_being_processed.RemoveNonStandardFields();

                // ReceivedDate holds the processing start time here. The finally block overwrites
                // it with the finishing time before the second store.
                email_being_processed.fields.SetValue("ReceivedDate", DateTime.Now.ToString(Formats.EmailProcessor.EmailProcessor_start_end_processing_time_log_format, CultureInfo.InvariantCulture));
                // Stores the email with empty output first, so a record exists even if later steps
                // fail. It is stored again with the full output at the end.
                ProcessedEmailsDB.StoreEmailInfo(email_source.id, email_being_processed, "");
            }

            catch (Exception exception_)
            {
                // The main try/finally below is never reached on this path, so the busy flag and
                // finish time must be reset here.
                lock (_exclusiveLock)
                {
                    _processing_email = false;
                    _time_emailparser_has_finished_its_activity = DateTime.Now;
                }

                // An empty output after the captured id gives an empty string.
                string output_content = string.Join(Environment.NewLine, OutputHandler.GetOutput(id_of_last_known_output_message).Select(x => x.Item2)); // This is a content of the message.

                // Saves whatever output was produced before the failure, under the same source id
                // as the earlier store.
                ProcessedEmailsDB.StoreEmailInfo(email_source.id, email_being_processed, output_content);

                // For a ThreadAbortException this call rethrows, so the two lines after it run
                // only for other exceptions.
                HandleEmailParserItemException(exception_);
                email_being_processed = null;
                return;

            }

            try
            {
                // The email uid in event_extra_info tells listeners which email of this source is
                // now being processed.
                OutputHandler.SendEvent(new Event() { event_type = EventType.email_processing, ep_item_id = email_source.id, event_extra_info = email_uid });

                // Never throws: on any error it returns placeholder strings instead of the title
                // and sender.
                Tuple<string, string> h = GetTitleAndFrom(email_being_processed);
                // The UID is URI-escaped because it becomes a query parameter of the link to the
                // detailed view of this email.
                string href = "detailed_email?email_source_id=" + email_being_processed.associated_email_source_id + "&p_id=" + Uri.EscapeDataString(email_being_processed.fields.GetValue(Email.UID_FIELD));
                // The title and sender come from the email itself, so both are HTML-encoded before
                // being placed in the banner markup.
                OutputHandler.SendMessage($"<div class=\"clickable_banner\" href=\"{href}\">Email title: " + System.Net.WebUtility.HtmlEncode(h.Item1) + $"<br>From: " + System.Net.WebUtility.HtmlEncode(h.Item2) + "</div>", OutputHandler.MessageType.processing_email_header, email_to_show: email_being_processed);
                OutputHandler.SendMessage($"Started running ... (elements will fade and appear as they run)", OutputHandler.MessageType.general);

                // Sends no text; the fields list is passed so the output can render the
                // extracted-fields table.
                OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, field_value_list: email_being_processed.fields, email_to_show: email_being_processed);

                // On either expired status this returns before any filter, parser or action runs.
                // The finally block still runs, so the email and its output are stored and
                // HandleFinishing is called.
                if (License.GetLicenseStatus() == LicenseStatus.evaluation_expired)
                {
                    OutputHandler.SendMessage(GetEvaluationExpiredMessage(), OutputHandler.MessageType.general, email_to_show: null);
                   
                    return;

                }
                else if (License.GetLicenseStatus() == LicenseStatus.license_expired)
                {
                    OutputHandler.SendMessage(GetLicenseExpiredMessage(), OutputHandler.MessageType.general, email_to_show: null);
                   
                    return;

                }

                // Must precede parsers and actions, which decide whether to run from the flags
                // that filters set.
                RunFilters();

                Item associated_email_source = ItemsStore.GetItemFromId(email_being_processed.associated_email_source_id);
                // Only direct descendants of the source are counted; parsers and actions under
                // filters are covered by the filter check below.
                int number_of_direct_parsers = (associated_email_source as Source).GetDirectDescendants().OfType<Parser>().Count();
                int number_of_direct_actionhubs = (associated_email_source as Source).GetDirectDescendants().OfType<Action>().Count();

                bool every_item_is_off = number_of_direct_parsers == 0 && number_of_direct_actionhubs == 0;

                // Becomes false as soon as any filter of this source has at least one direct
                // descendant. For example, one filter with a child parser keeps the "no enabled
                // items" message from being sent.
                bool every_filter_is_off = true;
                foreach (Filter filter in ItemsStore.filters.Where(x => x.filters_email_from_the_email_source_id == associated_email_source.id))
                {
                    if (filter.GetDirectDescendants().Count > 0)
                    {
                        every_filter_is_off = false;
                    }
                }

                if (every_item_is_off && every_filter_is_off)
                {
                    OutputHandler.SendMessage("There were no enabled items to work on.", OutputHandler.MessageType.general, email_to_show: null);
                    OutputHandler.SendMessage("", OutputHandler.MessageType.error);
                    OutputHandler.SendMessage("", OutputHandler.MessageType.error);
                }

                // We enforce that if "exit flag" is signalized we abort processing at the very moment it happens to be even if some task would have not ended.
                if (ExitProcessFlag.exit_process_flag.WaitOne(0))
                {
                    // WaitOne(0) only tests the flag without blocking. Returning here still runs
                    // the finally block, so output is stored.
                    return;
                }



                RunParsers();


                if (ExitProcessFlag.exit_process_flag.WaitOne(0))
                {
                    return;
                }



                RunActionsFeededByEmailSourcesFiltersOrParsers();

                if (ExitProcessFlag.exit_process_flag.WaitOne(0))
                {
                    return;
                }

            }

            catch (ThreadAbortException)
            {
                // Reached only for an abort raised outside the inner handlers; the finally block
                // still stores the output afterwards.
                OutputHandler.SendMessage("Received thread abort signal.", OutputHandler.MessageType.start_and_finished);
            }
            catch (Exception exception_)
            {

                HandleEmailParserItemException(exception_);

            }

            finally
            {
                // Here might be critical try-catch because if exception happens here or queuing any task then output would be lost. 

                try
                {

                    // Busy state ends before the output is stored, so IsIdle can report idle five
                    // seconds later even if storing fails.
                    lock (_exclusiveLock)
                    {
                        _processing_email = false;
                        _time_emailparser_has_finished_its_activity = DateTime.Now;
                    }

                    // Unlike the string.Join in the failure path, Aggregate throws on an empty
                    // sequence. That would send control to the catch below and skip the remaining
                    // finishing steps.
                    string output_content = OutputHandler.GetOutput(id_of_last_known_output_message).Select(x => x.Item2).Aggregate((a, b) => a + Environment.NewLine + b); // This is a content of the message.

                    // Overwrites the start time set earlier with the time processing finished.
                    email_being_processed.fields.SetValue("ReceivedDate", DateTime.Now.ToString(Formats.EmailProcessor.EmailProcessor_start_end_processing_time_log_format));
                    ProcessedEmailsDB.StoreEmailInfo(email_source.id, email_being_processed, output_content);

                    // If email was cached, we should re-store email in the cache - in case something changed.
                    if (EmailCache.IsCached(email_source.id, email_uid))
                    {
                        EmailCache.SaveToCache(email_source.id, email_uid, email_being_processed);
                    }

                    // Every item of every kind is notified, not only the items attached to this
                    // email source.
                    HandleFinishing();

                    OutputHandler.SendEvent(new Event() { event_type = EventType.email_processed, ep_item_id = email_source.id, event_extra_info = email_uid });

                    // Sent after email_processed so listeners can clear every running-item
                    // indicator at once.
                    OutputHandler.SendEvent(new Event() { event_type = EventType.no_running_items });
                    

                    string href = "detailed_email?email_source_id=" + email_being_processed.associated_email_source_id + "&p_id=" + Uri.EscapeDataString(email_being_processed.fields.GetValue(Email.UID_FIELD));
                    OutputHandler.SendMessage($"<div class=\"clickable_banner\" href=\"{href}\">Finished.</div>", OutputHandler.MessageType.general_fading_background, email_to_show: null);

                    // Cleared before the log flush; nothing after this line reads the email.
                    email_being_processed = null;

                    LogHandler.Flush();

                }
                catch (Exception exception_)
                {
                    // Sent as debug output only, because the normal output for this email may not
                    // have been stored.
                    OutputHandler.SendMessage("_Error in email processing tail logic. Output content might NOT be stored. Details:" + exception_.Message, OutputHandler.MessageType.debug);
                }
            }

        }
        /// <summary>
        /// Subjects longer than 60 characters are cut to their first 59 characters plus "...". For
        /// example, a 75-character subject becomes 62 characters, while one of exactly 60 is kept
        /// whole. The From value is parsed with MailBee's EmailAddress so only the bare address is
        /// returned. Any exception, such as a missing subject, yields "&lt;ERROR_GETTING&gt;" for
        /// both parts.
        /// </summary>
        private static Tuple<string, string> GetTitleAndFrom(Email email)
        {
            try
            {
                string title, subject = email.fields.GetValue(EmailFields.Subject);

                string From = email.fields.GetValue(EmailFields.From);
                MailBee.Mime.EmailAddress EmailTo = new MailBee.Mime.EmailAddress() { AsString = From };

                if (subject.Length > 60)
                { title = subject.Substring(0, 59) + "..."; }
                else
                { title = subject; }

                return new Tuple<string, string>(title, EmailTo.Email);
            }
            catch
            {
                return new Tuple<string, string>("<ERROR_GETTING>", "<ERROR_GETTING>");
            }

        }

        private static string GetEvaluationExpiredMessage()
        {
            // Returned as HTML: the line breaks and the link to the license form tab are rendered
            // by the output view.
            return "Your evaluation time of EmailParser has ended. Please buy a license, if this program is useful to you.<br>Buying a license is the best way to support this software.<br>Click <a href='licenseForm'>here</a> to open license form tab.<br>";
        }
        private static string GetLicenseExpiredMessage()
        {
            return "Your license has expired. Please buy a new one or you will not be able to use this program anymore. It's fair to buy a new license, because it helps software developers.<br>Click <a href = 'licenseForm'> here </a> to open license form tab<br>";
        }
        /// <summary>
        /// A ThreadAbortException is rethrown so aborts are never swallowed by the per-item catches
        /// that call this. When there is an inner exception, its message and stack trace are
        /// reported instead of the outer one. Each case sends one error message to the user and two
        /// debug messages.
        /// </summary>
        public static void HandleEmailParserItemException(Exception e)
        {
            if (e.GetType() == typeof(ThreadAbortException))
            {
                throw e;
            }
            if (e.InnerException != null)
            {
                OutputHandler.SendMessage("_Catched following exception: " + e.InnerException.Message + " . Please go to EmailParser GitHub repository issues page and post there your problem, screenshot of this error messages and how you might have reproduced problem if you would like problem fix to be done.", OutputHandler.MessageType.error);
                OutputHandler.SendMessage(e.InnerException.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.InnerException.StackTrace, OutputHandler.MessageType.debug);
            }
            else
            {
                OutputHandler.SendMessage("_Catched following exception: " + e.Message + " . Please go to EmailParser GitHub repository issues page and post there your problem, screenshot of this error messages and how you might have reproduced problem if you would like problem fix to be done.", OutputHandler.MessageType.error);
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
            }
        }



        /// <summary>
        /// Items are notified in this order: sources, filters, parsers, fields, then actions.
        /// </summary>
        private static void HandleFinishing()
        {
            foreach (Source emailsource in ItemsStore.sources)
            {
                emailsource.OnFinishedProcessingAnEmail();
            }
            foreach (Filter filter in ItemsStore.filters)
            {
                filter.OnFinishedProcessingAnEmail();
            }
            foreach (Parser parser in ItemsStore.parsers)
            {
                parser.OnFinishedProcessingAnEmail();
            }
            foreach (Field field in ItemsStore.fields)
            {
                field.OnFinishedProcessingAnEmail();
            }
            foreach (Action actionhub in ItemsStore.actions)
            {
                actionhub.OnFinishedProcessingAnEmail();
            }
        }


        /// <summary>
        /// Runs the filters of the email's source in repeated passes. A filter with an
        /// additional-filters condition waits until every filter it lists has run. The loop stops
        /// when a pass adds no newly run filter. For example, if B depends on A and B is listed
        /// first, pass one skips B and runs A. Pass two runs B, and pass three changes nothing and
        /// ends the loop. A filter whose dependencies never run is left unrun. Any failure is
        /// reported without being thrown, so parsers and actions still run.
        /// </summary>
        public static void RunFilters()
        {
            try
            {
                Item associated_email_source = ItemsStore.GetItemFromId(email_being_processed.associated_email_source_id);

                // A missing, non-source or disabled source means no filter runs for this email.
                if (associated_email_source == null || !(associated_email_source is Source) || !associated_email_source.enabled)
                {
                    return;
                }

                List<Filter> children_of_emailsource_to_run = ItemsStore.filters.Where(x => x.filters_email_from_the_email_source_id == associated_email_source.id).ToList();
                // Disabled filters count as already run and not passed. Filters depending on them
                // can then proceed, and their children are treated as on the failed branch.
                children_of_emailsource_to_run.Where(x => x.enabled == false).ToList().ForEach(x => { x.has_been_run = true; x.email_has_passed_the_filter = false; });//Reset value. This will not make any difference in final output because this filter will not be used as parser/action in the end anyways.
                int number_of_children_that_have_run = 0;
                do
                {

                    // Counted before each pass so the while condition can tell whether this pass
                    // ran anything new.
                    number_of_children_that_have_run = children_of_emailsource_to_run.Count(x => x.has_been_run == true);

                    foreach (Filter filter in children_of_emailsource_to_run.Where(x => x.has_been_run == false))
                    {
                        // Run child filter if its parent criteria is satisfied.
                        if (filter.additional_filters_condition == Filter.AdditionalFilterCondition.None || HasBeenRun(filter.ids_of_additional_filters))
                        {
                            try
                            {
                                // A throwing filter is reported and the pass continues with the
                                // other filters.
                                filter.Run();
                            }
                            catch (Exception exception_)
                            {

                                HandleEmailParserItemException(exception_);

                            }

                        }
                    }

                } while (children_of_emailsource_to_run.Count(x => x.has_been_run == true) > number_of_children_that_have_run);
            }

            catch (Exception exception_)
            {
                HandleEmailParserItemException(exception_);
            }
        }

        /// <summary>
        /// Returns true when each listed id that resolves to an item is a filter that has run. Ids
        /// that resolve to nothing are ignored, and an empty list returns true. An id that resolves
        /// to a non-filter item returns false.
        /// </summary>
        private static bool HasBeenRun(List<int> id_list)
        {
            foreach (int id in id_list)
            {
                Item item = ItemsStore.GetItemFromId(id);
                if (item != null)
                {
                    if (!(item is Filter) || (item as Filter).has_been_run == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Collects the direct parsers of the source and of each of its enabled filters, then runs
        /// each enabled one whose parent branch matches. The sign of
        /// applied_to_emails_from_emailsource_or_filter_id chooses the branch. For example, 7 runs
        /// only when filter 7 passed, and -7 only when filter 7 did not pass. When the parent is
        /// not a filter, neither check applies and the parser runs.
        /// </summary>
        public static void RunParsers()
        {
            Item associated_email_source = ItemsStore.GetItemFromId(email_being_processed.associated_email_source_id);
            if (associated_email_source == null || (!(associated_email_source is Source) || !associated_email_source.enabled))
            {
                return;
            }

            // Find all filters associated to this email source.
            List<Filter> children_of_emailsource_to_run = ItemsStore.filters.Where(x => x.filters_email_from_the_email_source_id == associated_email_source.id).ToList();

            // Find all parsers to run: both that are assoaciated to email source and filters children of email source.
            List<Parser> children_of_emailsource_and_its_filters_to_run = (associated_email_source as Source).GetDirectDescendants().OfType<Parser>().ToList();
            foreach (Filter filter in children_of_emailsource_to_run.Where(x => x.enabled == true))
            {
                children_of_emailsource_and_its_filters_to_run.AddRange(filter.GetDirectDescendants().OfType<Parser>());
            }

            // Run all parsers.
            foreach (Parser parser in children_of_emailsource_and_its_filters_to_run.Where(x => x.enabled == true))
            {

                // Checked before each parser, so an exit request stops the loop between parsers.
                if (ExitProcessFlag.exit_process_flag.WaitOne(0))
                {
                    return;
                }

                try
                {
                    // Math.Abs removes the sign, which only encodes the branch, to find the parent
                    // item.
                    Item item_to_check_parent_filter_pass_or_not = ItemsStore.GetItemFromId(Math.Abs(parser.applied_to_emails_from_emailsource_or_filter_id));

                    // If has a positive parent.
                    if (item_to_check_parent_filter_pass_or_not is Filter && parser.applied_to_emails_from_emailsource_or_filter_id > 0 && (item_to_check_parent_filter_pass_or_not as Filter).email_has_passed_the_filter == false)
                    {
                        continue;
                    }

                    // If has a negative parent.
                    if (item_to_check_parent_filter_pass_or_not is Filter && parser.applied_to_emails_from_emailsource_or_filter_id < 0 && (item_to_check_parent_filter_pass_or_not as Filter).email_has_passed_the_filter == true)
                    {
                        continue;
                    }


                    // A blank line, a title carrying the parser's id and name, and a running event
                    // are sent before Run, so the output shows which item produced the lines that
                    // follow.
                    OutputHandler.SendMessage("", OutputHandler.MessageType.general);
                    OutputHandler.SendMessage("Name:", OutputHandler.MessageType.title, null, null, null, parser.id, parser.GetItemName());
                    OutputHandler.SendEvent(new Event() { ep_item_id = parser.id, event_type = EventType.item_is_running });
                    parser.Run();

                }
                catch (Exception exception_)
                {

                    // A failing parser is reported and the loop moves on to the next parser.
                    HandleEmailParserItemException(exception_);

                }
            }
        }

        /// <summary>
        /// Takes every action with at least one direct ascendant that is a source, filter or
        /// parser. Run is called once for each ascendant that qualifies, so an action with two
        /// qualifying ascendants runs twice for the same email.
        /// </summary>
        public static void RunActionsFeededByEmailSourcesFiltersOrParsers()
        {
            foreach (Action actionhub in ItemsStore.actions.Where(x => x.GetDirectAscendants().Exists(y => y is Source || y is Filter || y is Parser)))
            {
                if (ExitProcessFlag.exit_process_flag.WaitOne(0))
                {
                    return;
                }

                try
                {
                    // Disabled actions are skipped before any ascendant is checked.
                    if (!actionhub.enabled)
                    {
                        continue;
                    }

                    foreach (Item ascendant in actionhub.GetDirectAscendants())
                    {

                        if (!(ascendant is Source || ascendant is Filter || ascendant is Parser))
                        {
                            continue;
                        }

                        // A source ascendant counts only if it is this email's own source.
                        if (ascendant is Source && ItemsStore.GetItemFromId(email_being_processed.associated_email_source_id) != ascendant)
                        {
                            continue;
                        }

                        // A filter ascendant counts only if it has run and belongs to this email's
                        // source.
                        if (ascendant is Filter && (!(ascendant as Filter).has_been_run || (ascendant as Filter).filters_email_from_the_email_source_id != email_being_processed.associated_email_source_id))
                        {
                            continue;
                        }

                        // An ActionHub under a filter runs only when the email passed that filter.
                        if (ascendant is Filter && actionhub is ActionHub && !(ascendant as Filter).email_has_passed_the_filter)
                        {
                            continue;
                        }

                        // Other action kinds under a filter follow run_condition.
                        // AfterFilterPassed needs a pass and AfterFilterNotPassed needs a failure.
                        // Any other condition never runs under a filter.
                        if (ascendant is Filter && !(actionhub is ActionHub) && !((actionhub.run_condition == RunCondition.AfterFilterPassed && (ascendant as Filter).email_has_passed_the_filter) || (actionhub.run_condition == RunCondition.AfterFilterNotPassed && !(ascendant as Filter).email_has_passed_the_filter)))
                        {
                            continue;
                        }

                        // A parser ascendant counts only after it has run for this email.
                        if (ascendant is Parser && !(ascendant as Parser).has_been_run)
                        {
                            continue;
                        }


                        OutputHandler.SendEvent(new Event() { ep_item_id = actionhub.id, event_type = EventType.item_is_running });


                        OutputHandler.SendMessage("", OutputHandler.MessageType.general);
                        OutputHandler.SendMessage("Name:", OutputHandler.MessageType.title, null, null, null, actionhub.id, actionhub.GetItemName());

                        actionhub.Run();
                    }
                }
                catch (Exception exception_)
                {

                    // The exception ends the remaining ascendants of this action only; the next
                    // action still runs.
                    HandleEmailParserItemException(exception_);

                }

            }
        }


        /// <summary>
        /// Returns false while an email is being processed and for five seconds after one finishes.
        /// For example, three seconds after finishing it returns false, and six seconds after it
        /// returns true.
        /// </summary>
        static public bool IsIdle()
        {
            lock (_exclusiveLock)
            {
                if (_processing_email)
                {
                    return false;
                }
                if (DateTime.Now - _time_emailparser_has_finished_its_activity < TimeSpan.FromSeconds(5))
                {
                    return false;
                }
            }
            return true;
        }
    }

}
