/*
 * Keeps the application's whole configuration (sources, filters, parsers, fields, actions, groups
 * and OAuth credentials) in static shared collections, and loads, repairs, saves and exports it.
 * Loading reads either a .xml file or the settings.xml entry of a zip-based .epsettings file. It
 * reads the version tag, passes the text through a chain of string-rewriting migration steps and
 * deserializes it. It then refills the existing collections in place, drops orphaned or duplicated
 * items, reconciles references and group numbers, and saves again when anything changed. Saving
 * serializes the collections to a temporary file beside the per-version settings.xml under the
 * roaming application data folder and copies it over. Other helpers hand out ids above every id in
 * use, resolve an item's parent or upstream items, gather the field names an action can see, and
 * swap items for reordering.
 */
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Actions;
using EmailParserBackendApi.Model.Fields;
using EmailParserBackendApi.Model.Filters;
using EmailParserBackendApi.Model.Parsers;
using EmailParserBackendApi.Model.Sources;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Action = EmailParserBackendApi.Model.Actions.Action;

namespace EmailParserBackendApi.InternalServices {
    /// <summary>
    /// All state is static, so every caller in the process shares one configuration. The
    /// collections are the live objects other code holds, which is why Update refills them in place
    /// rather than assigning new ones.
    /// </summary>
    public static class ItemsStore {


        /// <summary>
        /// Each collection synchronizes its own individual calls, while the load, save and export
        /// methods also serialize among themselves through spinlock. Items of every kind share one
        /// id space, which GetNewId, the duplicate check in ConvertXMLFromOlderVersions and
        /// GetItemAndParentFromId all rely on.
        /// </summary>
        public static SynchronizedCollection<Source> sources = new SynchronizedCollection<Source>();
        public static SynchronizedCollection<Filter> filters = new SynchronizedCollection<Filter>();
        public static SynchronizedCollection<Parser> parsers = new SynchronizedCollection<Parser>();
        public static SynchronizedCollection<Field> fields = new SynchronizedCollection<Field>();
        public static SynchronizedCollection<Action> actions = new SynchronizedCollection<Action>();
        public static SynchronizedCollection<ItemGroup> groups = new SynchronizedCollection<ItemGroup>();
        /// <summary>
        /// Credentials are loaded and saved with the rest but take no part in the id checks, the
        /// reference repairs or the group fixing.
        /// </summary>
        public static SynchronizedCollection<OAuthStoreElement> oauth_credentials = new SynchronizedCollection<OAuthStoreElement>();


        /// <summary>
        /// Ids handed out during the last minute, each with the time it was issued. GetNewId uses
        /// them so it does not reissue an id that a caller holds but has not yet added to a
        /// collection; entries older than one minute are dropped on the next call.
        /// </summary>
        static List<(DateTime, int)> generated_unique_ids = new List<(DateTime, int)>();
        /// <summary>
        /// Monitor lock taken by the load, save and export entry points. It is reentrant for the
        /// same thread, which matters because LoadSettingsFromDefaultPath calls
        /// LoadSettingsFromFile, loading may call SaveSettings, and SaveConfigToGZippedFile calls
        /// SaveSettings, all while the lock is already held.
        /// </summary>
        static object spinlock = new object();


        public static string LoadSettingsFromDefaultPath() {
            lock (spinlock) {
                //Use the path in the machine that is running this
                string default_settings_path =
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                    + @"\EmailParser\" + Assembly.GetEntryAssembly().GetName().Version?.ToString() + "\\settings.xml";
                // A missing file triggers recovery, which may copy settings.xml from an older
                // version folder into this one; the second check below then decides whether there
                // is anything to load.
                if (!File.Exists(default_settings_path)) {
                    //Try to recover from an older version
                    RecoverDataFromPreviousXmlVersionsIfNewOneAvailableIsEmpty();
                }
                if (!File.Exists(default_settings_path)) {
                    sources.Clear();
                    filters.Clear();
                    parsers.Clear();
                    fields.Clear();
                    actions.Clear();
                    groups.Clear();
                    //We tolerate this as we will create an empty config
                    return default_settings_path;
                }
                // Errors from loading, such as a file written by a newer program or malformed XML,
                // propagate to the caller of this method.
                LoadSettingsFromFile(default_settings_path);
                return default_settings_path;
            }
        }

        /// <summary>
        /// Chooses how to read the file by extension alone: .xml is read as text, .epsettings is
        /// opened as a zip and its settings.xml entry is read, and anything else throws. With
        /// disable_sources true, every loaded source is switched off after deserialization. Any
        /// exception is rethrown unchanged, and the in-memory collections are touched only after
        /// deserialization has succeeded.
        /// </summary>
        public static void LoadSettingsFromFile(string xml_or_epsettings_file_path, bool disable_sources = false) {
            lock (spinlock) {
                try {
                    //Be advised that this type of files does not allow parallell access (one process writing and another reading
                    //is not allowed).
                    if (!File.Exists(xml_or_epsettings_file_path)) {
                        // A missing file is an error here, unlike in LoadSettingsFromDefaultPath,
                        // which checks existence itself before calling in.
                        throw new Exception("The file '" + xml_or_epsettings_file_path + "' doesn't exist so no config has been loaded.");
                    }
                    string config_xml = null;
                    //Capture the different versions and call the correct versions
                    FileInfo fi = new System.IO.FileInfo(xml_or_epsettings_file_path);
                    // The extension is compared with its leading dot and ignoring case, so
                    // SETTINGS.XML matches, while a file with no extension falls through to the
                    // error branch.
                    if (fi.Extension.Equals(@".xml", StringComparison.InvariantCultureIgnoreCase)) {
                        //If the file has a .xml extension we don't need to deserialize it
                        config_xml = File.ReadAllText(xml_or_epsettings_file_path);
                    }
                    else if (fi.Extension.Equals(@".epsettings", StringComparison.InvariantCultureIgnoreCase)) {
                        //Otherwise must be a zip file with a file inside
                        config_xml = GetSettingsXMLContentsFromEpSettingsFile(xml_or_epsettings_file_path);
                    }
                    else {
                        throw new Exception("The file to be loaded doesn't have a well known file format. Please use the formats: .xml or .epsettings.");
                    }
                    // Migration, deserialization, repair and the possible re-save all happen in
                    // this call. Any re-save writes to the default settings path, not back to the
                    // file that was loaded.
                    ConvertXMLFromOlderVersions(config_xml, disable_sources);
                }
                catch {
                    throw;
                }
            }
        }

        /// <summary>
        /// Brings the XML text up to the current format, deserializes it into SettingsFileModel,
        /// and then repairs the loaded object graph in place. Each migration step is a plain string
        /// rewrite guarded by the file's version, and the steps are cumulative and ordered: a file
        /// at version 45 passes through all eight, while one at 57 passes only through V58, V59 and
        /// V61. modified_the_loaded_xml records whether any migration or repair changed something;
        /// if so, the result is saved once at the end.
        /// </summary>
        private static void ConvertXMLFromOlderVersions(string config_xml, bool disable_sources = false) 
        {
            try {
                //Capture the different versions and call the correct versions
                int version_of_file = GetVersionOfXmlFile(config_xml);
                // Both versions are reduced to major*10+minor, so a file tagged v4.5.1 and a
                // program at 4.5 both become 45. A file without a recognizable tag counts as 0 and
                // therefore runs every migration.
                int version_of_program = Assembly.GetEntryAssembly().GetName().Version.Major * 10 + Assembly.GetEntryAssembly().GetName().Version.Minor;
                // Files from a newer program are refused, e.g. a 4.6 file opened by a 4.5 program
                // compares 46 > 45 and throws before the collections are touched.
                if (version_of_file > version_of_program)
                {
                    throw new Exception("The config file you are attempting to read was produced by a newer version of this program than the one you are using now (" + version_of_program.ToString() + "). This is an Unacceptable state, update this application and then try to reopen this file. Version of the file: " + version_of_file.ToString());
                }
                bool modified_the_loaded_xml = false;
                // Each step runs for every file version below the number in its name, so a version
                // 55 or 56 file skips straight to V57. V50 undoes part of what V46 writes, so the
                // two must keep this order.
                if (version_of_file <= 45) {
                    config_xml = XmlConfig_V46(config_xml);
                    modified_the_loaded_xml = true;
                }
                if (version_of_file < 50) {
                    config_xml = XmlConfig_V50(config_xml);
                    modified_the_loaded_xml = true;
                }
                if (version_of_file <= 52) {
                    config_xml = XmlConfig_V53(config_xml);
                    modified_the_loaded_xml = true;
                }
                if (version_of_file <= 53) {
                    config_xml = XmlConfig_V54(config_xml);
                    modified_the_loaded_xml = true;
                }
                if (version_of_file <= 56) {
                    config_xml = XmlConfig_V57(config_xml);
                    modified_the_loaded_xml = true;
                }
                if (version_of_file <= 57) {
                    config_xml = XmlConfig_V58(config_xml);
                    modified_the_loaded_xml = true;
                }
                if (version_of_file <= 58) {
                    config_xml = XmlConfig_V59(config_xml);
                    modified_the_loaded_xml = true;
                }
                if (version_of_file <= 60) {
                    config_xml = XmlConfig_V61(config_xml);
                    modified_the_loaded_xml = true;
                }
                // Remove all non-XML characters matching the following Unicode ranges:
                // - 0x00 - 0x1F  → C0 control characters (except tab, line feed and carriage return)
                // - 0xD800 - 0xDFFF → Unpaired UTF-16 surrogate halves
                // - 0xFFFE - 0xFFFF → Special characters that are invalid in XML
                // - U+1F150-U+1F170 -> Unicode enclosed letters, these don't seem to be supported in
                //   xml ... (one surrogate pair each: a regular expression cannot name them with \u)
                string cleanedXml = Regex.Replace(config_xml, @"[\x00-\x08\x0B\x0C\x0E-\x1F\x7F\uFFFE\uFFFF\uFEFF]|\uD83C[\uDD50-\uDD70]", "");
                // The Replace above only deletes characters, so a shorter result is enough to show
                // that something was removed and that the cleaned text should be saved back.
                if (cleanedXml.Length != config_xml.Length) {
                    modified_the_loaded_xml = true;
                    config_xml = cleanedXml;
                }
                if (config_xml.IndexOf("\uFEFF") != -1) {
                    StringBuilder sb = new StringBuilder(config_xml);
                    config_xml = sb.Replace('\uFEFF', ' ').Replace("<?xml version='1.0'?>", " ").Replace("<?xml version=\"1.0\"?>", " ").Replace("<?xml version='1.0'?>\"", " ").Replace("<?xml version=\"1.0\"?>\"", " ").Replace("<?xml version='1.0'?>'", " ").Replace("<?xml version=\"1.0\"?>>", " ").ToString();
                }
                // Deserialization reads through an XmlReader over the in-memory string. A
                // malformed document makes Deserialize throw, which leaves the collections as they
                // were and propagates to the caller.
                using (StringReader stringReader = new StringReader(config_xml)) {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader)) {
                        XmlSerializer serializer = new XmlSerializer(typeof(SettingsFileModel));
                        SettingsFileModel sfm_load = serializer.Deserialize(xmlReader) as SettingsFileModel;
                        //Rewrite the content of the internal lists instead of creating new ones. If we create a new list our bindings
                        //don't work.
                        Update(sources, sfm_load.sources);
                        // From here on, every repair works on the shared collections themselves
                        // rather than on sfm_load, and items keep the order they had in the file.
                        Update(filters, sfm_load.filters);
                        Update(parsers, sfm_load.parsers);
                        Update(fields, sfm_load.fields);
                        Update(actions, sfm_load.actions);
                        Update(groups, sfm_load.groups);
                        Update(oauth_credentials, sfm_load.oauth_credentials);
                        // The debug flag is the only non-list setting restored from the file, and
                        // SaveSettings writes it back from the same static field.
                        OutputHandler.is_debug_mode_enabled = sfm_load.is_debug_mode_enabled;
                        //Instead when loading from older versions just disable this sources by default
                        if (disable_sources) {
                            // Disabling the sources does not set modified_the_loaded_xml, so this
                            // alone does not cause a re-save.
                            foreach (Source s in sources) {
                                s.enabled = false;
                            }
                        }
                        //In older versions this was the configuration for new fields, so documents don't break
                        if (version_of_file < 47) {
                            // Before version 47, fields could be stored with id 0. Each such field
                            // gets a fresh id from GetNewId, which already sees the loaded items,
                            // so for example loaded ids up to 12 give the fields 13, 14 and so on.
                            foreach (Field field in fields) {
                                if (field.id == 0) {
                                    field.id = GetNewId();
                                    modified_the_loaded_xml = true;
                                }
                            }
                        }

                        //If there is a parser in this configuration that doesn't have it's parent delete it.
                        //The application will not be able to load if there is a field that doesn't have a parser
                        List<Field> orphaned_fields = new List<Field>();
                        // A field whose belongs_to_the_parser_id matches no parser is collected
                        // first and removed afterwards, because removing from a collection while
                        // enumerating it would break the enumeration.
                        foreach (Field field in fields) {
                            if (parsers.FirstOrDefault(f => f.id == field.belongs_to_the_parser_id) == null) {
                                orphaned_fields.Add(field);
                                modified_the_loaded_xml = true;
                            }
                        }
                        foreach (Field field in orphaned_fields) {
                            bool exito = fields.Remove(field);
                        }
                        //This shouldn't happen usually, but in some cases it seems to happen
                        List<Filter> orphaned_filters = new List<Filter>();
                        // The same two-pass pattern applies to filters: a filter whose source id
                        // matches no loaded source is dropped.
                        foreach (Filter filters_element in filters) {
                            if (sources.FirstOrDefault(f => f.id == filters_element.filters_email_from_the_email_source_id) == null) {
                                orphaned_filters.Add(filters_element);
                                modified_the_loaded_xml = true;
                            }
                        }
                        foreach (Filter filters_element in orphaned_filters) {
                            bool exito = filters.Remove(filters_element);
                        }

                        //We found an adversary that ingest strings with successive whitespaces to 
                        //break strings. like email@addre      ss.com"which is very equivalent in the
                        //string matching techniques. So if we find such a thing in the
                        //examples from xpath or jsonpath we replace this whitespaces with just 1.
                        foreach (Field field in fields) {
                            string aux = field.test_input_text.Replace("\x00A0", " ");
                            if (aux.Length != field.test_input_text.Length) {
                                field.test_input_text = aux;
                                modified_the_loaded_xml = true;
                            }
                        }
                        //Check that there are no repeated ids and if there is change one of them
                        //Attempt to fix persistence inconsistencies by checking the 
                        //correctness of references (source_id, item_id, parent_id)
                        Dictionary<int, Item> ids = new Dictionary<int, Item>();
                        // One dictionary maps ids across sources, filters, parsers, fields and
                        // actions, filled in that order. The first item seen keeps the id and
                        // every later holder is listed as a duplicate: with a source and a parser
                        // both at id 5, the source stays in ids and the parser is listed. Groups
                        // take no part. The dictionary is reused below for all reference checks
                        // and still maps each id to its first holder after the duplicates are
                        // removed.
                        List<Item> items_with_repeated_ids = new List<Item>();
                        foreach (Source s in sources) {
                            if (!ids.ContainsKey(s.id)) {
                                ids.Add(s.id, s as Item);
                            }
                            else {
                                items_with_repeated_ids.Add(s as Item);
                            }
                        }
                        foreach (Filter s in filters) {
                            if (!ids.ContainsKey(s.id)) {
                                ids.Add(s.id, s as Item);
                            }
                            else {
                                items_with_repeated_ids.Add(s as Item);
                            }
                        }
                        foreach (Parser s in parsers) {
                            if (!ids.ContainsKey(s.id)) {
                                ids.Add(s.id, s as Item);
                            }
                            else {
                                items_with_repeated_ids.Add(s as Item);
                            }
                        }
                        foreach (Field s in fields) {
                            if (!ids.ContainsKey(s.id)) {
                                ids.Add(s.id, s as Item);
                            }
                            else {
                                items_with_repeated_ids.Add(s as Item);
                            }
                        }
                        foreach (Action s in actions) {
                            if (!ids.ContainsKey(s.id)) {
                                ids.Add(s.id, s as Item);
                            }
                            else {
                                items_with_repeated_ids.Add(s as Item);
                            }
                        }
                        // Duplicate sources, parsers and actions are always removed. A duplicate
                        // filter is removed only when its source exists, and a duplicate field
                        // only when its parser exists.
                        foreach (Item item in items_with_repeated_ids) {
                            // An exception while removing one item is swallowed, so the remaining
                            // duplicates are still processed.
                            try {
                                // The as-casts are tested in source, filter, parser, field and
                                // action order; the first that applies decides, and continue skips
                                // the remaining tests.
                                if (item as Source != null) {
                                    sources.Remove(item as Source);
                                    continue;
                                }
                                if (item as Filter != null) {
                                    if (sources.FirstOrDefault(i => i.id == (item as Filter).filters_email_from_the_email_source_id) != null) {
                                        filters.Remove(item as Filter);
                                    }
                                    continue;
                                }
                                if (item as Parser != null) {
                                    bool exito = parsers.Remove(item as Parser);
                                    continue;
                                }
                                if (item as Field != null) {
                                    if (parsers.FirstOrDefault(i => i.id == (item as Field).belongs_to_the_parser_id) != null) {
                                        bool exito = fields.Remove(item as Field);
                                    }
                                    continue;
                                }
                                if (item as Action != null) {
                                    bool exito = actions.Remove(item as Action);
                                    continue;
                                }
                            }
                            catch {
                                //Ignore possible exceptions
                            }
                        }
                        //Item references must exist
                        foreach (Filter email_filter in filters) {
                            // Filters take the group of the source they read from. The lookup goes
                            // through ids, so it uses the first holder of that id and only acts
                            // when that item is a Source. For example, a filter in group 2 whose
                            // source is in group 0 is moved to group 0.
                            if (ids.ContainsKey(email_filter.filters_email_from_the_email_source_id)) {
                                if (ids[email_filter.filters_email_from_the_email_source_id] is Source) {
                                    Source source = ids[email_filter.filters_email_from_the_email_source_id] as Source;
                                    if (email_filter.group_number != source.group_number) {
                                        email_filter.group_number = source.group_number;
                                        modified_the_loaded_xml = true;
                                    }
                                }
                            }
                        }
                        // Fields likewise take their parser's group number, again only when the
                        // referenced id belongs to a Parser.
                        foreach (Field field in fields) {
                            if (ids.ContainsKey(field.belongs_to_the_parser_id)) {
                                if (ids[field.belongs_to_the_parser_id] is Parser) {
                                    Parser parser = ids[field.belongs_to_the_parser_id] as Parser;
                                    if (field.group_number != parser.group_number) {
                                        field.group_number = parser.group_number;
                                        modified_the_loaded_xml = true;
                                    }
                                }
                            }
                        }
                        // An additional filter id is kept only if it names a filter attached to
                        // the same source as this filter. Unknown ids, ids of other item kinds and
                        // filters of other sources are collected in aux and removed after the
                        // scan. For example, filter 8 on source 1 listing 9 (a filter on source 2)
                        // and 10 (a parser) ends with neither.
                        foreach (Filter filters_element in filters) {
                            List<int> aux = new List<int>();
                            foreach (int item in filters_element.ids_of_additional_filters) {
                                if (!ids.ContainsKey(item)) {
                                    aux.Add(item);
                                    continue;
                                }
                                if (!(ids[item] is Filter)) {
                                    aux.Add(item);
                                    continue;
                                }
                                if ((ids[item] as Filter).filters_email_from_the_email_source_id != filters_element.filters_email_from_the_email_source_id) {
                                    aux.Add(item);
                                    continue;
                                }
                            }
                            foreach (int item in aux) {
                                bool exito = filters_element.ids_of_additional_filters.Remove(item);
                            }
                            if (aux.Count > 0) {
                                modified_the_loaded_xml = true;
                            }
                        }
                        // A parser's input reference is looked up by absolute value, so 7 and -7
                        // both require item 7 to exist. A reference that names no item is reset to
                        // 0, and 0 itself is skipped by this check.
                        foreach (Parser parser in parsers) {
                            if (parser.applied_to_emails_from_emailsource_or_filter_id != 0) {
                                if (!ids.ContainsKey(Math.Abs(parser.applied_to_emails_from_emailsource_or_filter_id))) {
                                    parser.applied_to_emails_from_emailsource_or_filter_id = 0;
                                    modified_the_loaded_xml = true;
                                }
                            }
                        }
                        // A second check on fields, this time against ids: a field is removed when
                        // its parser id is unknown or belongs to an item that is not a parser,
                        // e.g. a field pointing at id 5 where 5 is a source.
                        List<Field> fields_parentless = new List<Field>();
                        foreach (Field field in fields) {
                            if (!ids.ContainsKey(field.belongs_to_the_parser_id)) {
                                fields_parentless.Add(field);
                            }
                            else if (!(ids[field.belongs_to_the_parser_id] is Parser)) {
                                fields_parentless.Add(field);
                            }
                        }
                        if (fields_parentless.Count > 0) {
                            modified_the_loaded_xml = true;
                            foreach (Field field in fields_parentless) {
                                fields.Remove(field);
                            }
                        }
                        // Actions follow the same rule as parsers: an apply_to_output_from_id
                        // whose absolute value names no item is cleared to 0.
                        foreach (Action action in actions) {
                            if (action.apply_to_output_from_id != 0) {
                                if (!ids.ContainsKey(Math.Abs(action.apply_to_output_from_id))) {
                                    action.apply_to_output_from_id = 0;
                                    modified_the_loaded_xml = true;
                                }
                            }
                        }
                        // Removes groups that repeat a number, keeping the first group for each
                        // number in file order, and rebuilds the collection only when something
                        // was dropped. For example, groups numbered 0, 1, 1, 2 become 0, 1, 2.
                        List<int> items_group;
                        List<ItemGroup> aux_groups;
                        items_group = new List<int>();
                        aux_groups = new List<ItemGroup>();
                        foreach (ItemGroup g in groups) {
                            if (!items_group.Exists(i => i == g.number)) {
                                items_group.Add(g.number);
                                aux_groups.Add(g);
                            }
                        }
                        if (groups.Count != aux_groups.Count) {
                            modified_the_loaded_xml = true;
                            groups.Clear();
                            foreach (ItemGroup g in aux_groups) {
                                groups.Add(g);
                            }
                        }
                        //In versions 54 and lower there were items with the same group number
                        //with different names in the XML, now groups must be unique :-)
                        if (version_of_file < 55) {
                            // Files older than 55 carried a group inside each item, which V54
                            // turns into one ItemGroup per item. The group list can therefore hold
                            // groups that no item uses, and only groups whose number is used by
                            // some item in ids are kept.
                            HashSet<int> available_group_numbers = new HashSet<int>();
                            foreach (KeyValuePair<int, Item> item in ids.ToList()) {
                                available_group_numbers.Add(item.Value.group_number);
                            }
                            List<ItemGroup> groups_to_use = new List<ItemGroup>();
                            foreach (ItemGroup group in groups) {
                                if (available_group_numbers.Contains(group.number)) {
                                    groups_to_use.Add(group);
                                }
                            }
                            if (groups.Count != groups_to_use.Count) {
                                modified_the_loaded_xml = true;
                                groups.Clear();
                                foreach (var g in groups_to_use) {
                                    groups.Add(g);
                                }
                            }
                        }
                        //In older configurations there are items with references to inexistent groups
                        //or ingroups 0. Try to fit this items in existing groups or create a new group
                        //for them.
                        if (groups.Count == 0) {
                            // An empty group list gets a group numbered 0, so groups[0] in the
                            // next loop always exists.
                            groups.Add(new ItemGroup() { name = "Default Group", number = 0 });
                            modified_the_loaded_xml = true;
                        }
                        // Any item whose group number matches no group is moved into the first
                        // group; when only the default group exists, every such item ends up in
                        // group 0.
                        foreach (KeyValuePair<int, Item> item in ids.ToList()) {
                            if (groups.FirstOrDefault(g => g.number == item.Value.group_number) == null) {
                                item.Value.group_number = groups[0].number;
                            }
                        }
                        //Null strings are problematic for the UI so they are processed here.
                        foreach (var g in groups) {
                            if (g.name == null) {
                                g.name = "";
                            }
                        }
                        //One of the changes will cause to save the config again
                        if (modified_the_loaded_xml) {
                            // SaveSettings runs while the caller still holds spinlock, which the
                            // reentrant lock allows. Save errors are reported through
                            // OutputHandler rather than thrown, so a failed re-save does not fail
                            // the load.
                            SaveSettings();
                        }
                    }
                }
            }
            catch {
                throw;
            }
        }

        /// <summary>
        /// Opens the archive read-only and returns the text of the first entry whose file name is
        /// settings.xml, ignoring case and any folder in the entry path. If reading that entry
        /// throws, the loop moves on to later entries, and when none yields text an exception is
        /// thrown. A missing file makes the FileStream constructor throw, and both the stream and
        /// the archive are disposed on every path.
        /// </summary>
        public static string GetSettingsXMLContentsFromEpSettingsFile(string file_path) {
            using (FileStream zipToOpen = new FileStream(file_path, FileMode.Open)) {
                using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries) {   
                        if (entry.Name.Equals("settings.xml", StringComparison.InvariantCultureIgnoreCase)) {
                            using (StreamReader stream = new StreamReader(entry.Open())) {
                                try {
                                    string contents = stream.ReadToEnd();
                                    stream.Close();
                                    return contents;
                                }
                                catch {
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
            throw new Exception("There is no Xml configuration inside the file.");
        }

        /// <summary>
        /// Writes the whole configuration to &lt;path&gt;.tmp, then copies it over settings.xml and
        /// deletes the temporary file, so settings.xml is replaced only after serialization
        /// finished. The version folder is created on first save, and the temporary stream is
        /// locked over its whole range while writing. Errors are not thrown: the message plus up to
        /// two levels of inner messages goes to OutputHandler, and a failure before the copy leaves
        /// settings.xml as it was.
        /// </summary>
        public static void SaveSettings() {
            lock (spinlock) {
                string default_settings_path =
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                    + @"\EmailParser\" + Assembly.GetEntryAssembly().GetName().Version?.ToString() + "\\settings.xml";
                string default_settings_folder = Path.GetDirectoryName(default_settings_path);         
                if (!Directory.Exists(default_settings_folder))
                {
                    DirectoryInfo di = Directory.CreateDirectory(default_settings_folder);
                }
                FileStream stream = null;
                try {
                    stream = new FileStream(default_settings_path + ".tmp", FileMode.Create);
                    stream.Lock(0, long.MaxValue);
                    XmlSerializer serializer = new XmlSerializer(typeof(SettingsFileModel));

                    SettingsFileModel sfm_save = new SettingsFileModel();
                    // ToList takes a snapshot of each shared collection, so the serializer works
                    // on plain lists.
                    sfm_save.sources = sources.ToList();
                    sfm_save.filters = filters.ToList();
                    sfm_save.parsers = parsers.ToList();
                    sfm_save.fields = fields.ToList();
                    sfm_save.actions = actions.ToList();
                    sfm_save.groups = groups.ToList();
                    sfm_save.oauth_credentials = oauth_credentials.ToList();
                    sfm_save.is_debug_mode_enabled = OutputHandler.is_debug_mode_enabled;
                    sfm_save.config_file_format = "v" + Assembly.GetAssembly(typeof(ItemsStore)).GetName().Version.ToString();

                    serializer.Serialize(stream, sfm_save);
                    stream.Unlock(0, long.MaxValue);
                    stream.Close();
                    // Overwrites any existing settings.xml; the temporary file is deleted only
                    // after the copy has succeeded.
                    File.Copy(default_settings_path + ".tmp", default_settings_path, true);
                    File.Delete(default_settings_path + ".tmp");
                }
                catch (Exception e) {
                    if (stream != null) {
                        stream.Unlock(0, long.MaxValue);
                        stream.Close();
                    }
                    string message = e.Message;
                    if (e.InnerException != null) {
                        message += "\n" + e.InnerException.Message;
                        if (e.InnerException.InnerException != null) {
                            message += "\n" + e.InnerException.InnerException.Message;
                        }
                    }
                    OutputHandler.SendMessage("An error occurred while writing to " + default_settings_path
                         + "\n" + message
                         , OutputHandler.MessageType.error);
                }
            }
        }

        /// <summary>
        /// Finds the newest older version folder under &lt;AppData&gt;\EmailParser and copies its
        /// settings files into the current version folder, which is created even when nothing is
        /// found. Candidates are each major.minor from one below the current down to 4.1, written
        /// as major.minor.0.0, plus four 4.5.3.x folders. Failures are reported through
        /// OutputHandler, not thrown.
        /// </summary>
        private static void RecoverDataFromPreviousXmlVersionsIfNewOneAvailableIsEmpty() {
            Version newest_version = Assembly.GetEntryAssembly().GetName().Version;
            string windows_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\EmailParser\";
            string default_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                                  + @"\EmailParser\" + newest_version.ToString();
            if (!Directory.Exists(default_path)) {
                Directory.CreateDirectory(default_path);
            }
            List<string> former_windows_product_versions = new List<string>();
            for (int former_version = newest_version.Major * 10 + newest_version.Minor - 1; former_version > 40; former_version--) {
                former_windows_product_versions.Add((former_version / 10).ToString() + "." + (former_version % 10).ToString() + ".0.0");
            }
            //In some date the developer changed how the settings where stored, this version supports this older
            //versions.
            former_windows_product_versions.Add("4.5.3.0");
            former_windows_product_versions.Add("4.5.3.1");
            former_windows_product_versions.Add("4.5.3.2");
            former_windows_product_versions.Add("4.5.3.3");
            try {
                string path_to_copy_from = "";
                int max_version = 0;
                foreach (string v in former_windows_product_versions) {
                    if (Directory.Exists(windows_path + v)) {
                        int search_version = 0;
                        if (int.TryParse(v.Replace(".", ""), out search_version)) {
                            if (search_version > max_version) {
                                path_to_copy_from = v;
                                max_version = search_version;
                            }
                        }
                    }
                }
                if (String.IsNullOrEmpty(path_to_copy_from)) {
                    return;
                }
                string old_settings_path = windows_path + path_to_copy_from;
                List<string> files_to_copy_from = new List<string>();
                files_to_copy_from.Add("settings.xml");
                files_to_copy_from.Add("settings.bak");
                files_to_copy_from.Add("settings.json");
                files_to_copy_from.Add("settings.xml.old");
                // Copies each of the four files that exists. File.Copy here does not overwrite, so
                // a file already present in the current folder throws and ends the copying through
                // the catch below.
                foreach (string file_name in files_to_copy_from) {
                    if (File.Exists(old_settings_path + @"\" + file_name)) {
                        File.Copy(old_settings_path + @"\" + file_name, default_path + @"\" + file_name);
                    }
                }
            }
            catch (Exception e) {
                string message = e.Message;
                if (e.InnerException != null) {
                    message += "\n" + e.InnerException.Message;
                    if (e.InnerException.InnerException != null) {
                        message += "\n" + e.InnerException.InnerException.Message;
                    }
                }
                OutputHandler.SendMessage("An error occurred while recovering data from a previous version of this program, "
                    + "this version can recover configurations from versions all the way to version 4.5.3. The message is: " + message,
                    OutputHandler.MessageType.error);
            }

        }

        /// <summary>
        /// Exports the configuration as a zip holding one settings.xml entry, the form
        /// GetSettingsXMLContentsFromEpSettingsFile reads back. It saves the live collections
        /// first, rereads the saved file, strips indentation before tags, writes the result to a
        /// temp file and copies that into the archive. An existing destination is deleted first.
        /// Errors are reported through OutputHandler rather than thrown, and the temp file is
        /// deleted in finally.
        /// </summary>
        public static void SaveConfigToGZippedFile(string destination_file_path) {
            lock (spinlock) {
                string temp_file_unzipped = null;
                try {
                    string default_settings_path =
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                        + @"\EmailParser\" + Assembly.GetEntryAssembly().GetName().Version?.ToString() + "\\settings.xml";
                    //Just in case the zipped file already existed we delete it
                    if (File.Exists(destination_file_path)) {
                        File.Delete(destination_file_path);
                    }
                    //First dump the configuration to an xml file
                    SaveSettings();
                    //Reduce the size of the XML by deleting all non structured text characters
                    string xml_configuration = System.IO.File.ReadAllText(default_settings_path);
                    // Only the indentation at the start of a line before a tag is removed, so text
                    // values keep their spaces.
                    xml_configuration = Regex.Replace(xml_configuration, @"^[^\S\r\n]+(?=<)", "", RegexOptions.Multiline);
                    //Dump the reduced configuration into a temporal file
                    temp_file_unzipped = Path.GetTempFileName();
                    // Path.GetTempFileName has already created the file whose name is kept in
                    // temp_file_unzipped, so finally can delete it even when a later step fails.
                    File.WriteAllText(temp_file_unzipped, xml_configuration);
                    //Now create the zip file
                    using (ZipArchive archive = new ZipArchive(System.IO.File.OpenWrite(destination_file_path), ZipArchiveMode.Create)) {
                        //Add the settings file to the archive
                        using (StreamWriter writer = new StreamWriter(archive.CreateEntry("settings.xml").Open())) {
                            // Disposing the archive at the end of its using block writes the zip's
                            // central directory, and that happens before any catch or finally
                            // runs.
                            using (StreamReader reader = new StreamReader(temp_file_unzipped)) {
                                writer.Write(reader.ReadToEnd());
                            }
                        }
                    }
                }
                catch (Exception e) {
                    string message = e.Message;
                    if (e.InnerException != null) {
                        message += "\n" + e.InnerException.Message;
                        if (e.InnerException.InnerException != null) {
                            message += "\n" + e.InnerException.InnerException.Message;
                        }
                    }
                    OutputHandler.SendMessage("An error occurred while serializing the configuration. \n The message is: " + message,
                       OutputHandler.MessageType.error);
                }
                finally {
                    //delete the temporal file
                    if (!String.IsNullOrEmpty(temp_file_unzipped))
                        if (File.Exists(temp_file_unzipped))
                            File.Delete(temp_file_unzipped);
                }
            }
        }

        //A number of items in the logic of the software need to have unique ids, I don't like unique guids because they are not practical
        public static int GetNewId() {
            //First clear out old ids after 1 minute (better than holding the reference to the object during such time)
            HashSet<int> actual_ids = new HashSet<int>();
            //We must be able to return the ids we give in the UI back. Here's the only point in the code the ids can be
            //assigned so lets ignore the ids we have given to the UI recently (in the last minute)
            int removed_items = generated_unique_ids.RemoveAll(l => DateTime.Now - l.Item1 > TimeSpan.FromMinutes(1));
            // The candidate set is the union of the recent reservations and every id in the five
            // item collections; groups and credentials are not consulted.
            actual_ids.UnionWith(generated_unique_ids.Select(l => l.Item2));

            actual_ids.UnionWith(sources.Select(l => l.id));
            actual_ids.UnionWith(filters.Select(l => l.id));
            actual_ids.UnionWith(parsers.Select(l => l.id));
            actual_ids.UnionWith(fields.Select(l => l.id));
            actual_ids.UnionWith(actions.Select(l => l.id));
            // With nothing loaded and nothing reserved the set holds only 0, so the first id
            // handed out is 1.
            if (actual_ids.Count == 0) {
                actual_ids.Add(0);
            }
            // Normally the result is the largest id plus one, e.g. items 3 and 7 with 9 reserved
            // in the last minute give 10; gaps below the maximum are not reused.
            int idx = actual_ids.Max();
            int new_id;
            // Only when the largest id reaches Int32.MaxValue - 1 does it search upward from 1 for
            // the smallest unused positive id, e.g. with 1, 2 and 4 taken it returns 3.
            if (idx >= Int32.MaxValue - 1) {
                int n = 0;
                do {
                    n += 1;
                } while (actual_ids.Contains(n) && n <= Int32.MaxValue);
                if (n == Int32.MaxValue) {
                    throw new Exception("There are no more ids available.");
                }
                new_id = n;
            }
            else {
                new_id = idx + 1;
            }
            // The id is reserved with the current time, so calls within the next minute skip it
            // even before the item carrying it is added to a collection.
            generated_unique_ids.Add((DateTime.Now, new_id));
            return new_id;
        }

        /// <summary>
        /// Searches sources, filters, parsers, fields and actions in that order and returns the
        /// first match with its parent: a filter's source, a field's parser, and null for the other
        /// kinds. An unknown id returns a tuple of two nulls, not null itself, and a filter or
        /// field whose parent is gone comes back with a null parent.
        /// </summary>
        public static Tuple<Item, Item> GetItemAndParentFromId(int id) {
            Source s = sources.FirstOrDefault(src => src.id == id);
            if (s != null) {
                return new Tuple<Item, Item>(s, null);
            }
            Filter f = filters.FirstOrDefault(fil => fil.id == id);
            if (f != null) {
                return new Tuple<Item, Item>(f, sources.FirstOrDefault(src => src.id == (f as Filter).filters_email_from_the_email_source_id));
            }
            Parser p = parsers.FirstOrDefault(par => par.id == id);
            if (p != null) {
                return new Tuple<Item, Item>(p, null);
            }
            Field fi = fields.FirstOrDefault(fi1 => fi1.id == id);
            if (fi != null) {
                return new Tuple<Item, Item>(fi, parsers.FirstOrDefault(pr => pr.id == (fi as Field).belongs_to_the_parser_id));
            }
            Action ac = actions.FirstOrDefault(act => act.id == id);
            if (ac != null) {
                return new Tuple<Item, Item>(ac, null);
            }
            return new Tuple<Item, Item>(null, null);
        }

        /// <summary>
        /// Drops the parent and returns null for an unknown id.
        /// </summary>
        public static Item GetItemFromId(int id) {
            return GetItemAndParentFromId(id).Item1;
        }

        //This was created to implement swapping in lists for drag and drop of items
        //Probably they exist an abstract type or something to swap items in an ordered list more easily

        public static void SwapEmailSources(Source a, Source b) {
            // Swaps the two positions in place when both sources are present and does nothing
            // otherwise; passing the same source twice leaves the list unchanged.
            int idx_a = sources.IndexOf(a);
            int idx_b = sources.IndexOf(b);
            if (idx_a != -1) {
                if (idx_b != -1) {
                    sources[idx_a] = b;
                    sources[idx_b] = a;
                }
            }
        }

        /// <summary>
        /// Same swap rule for filters: no change unless both are found.
        /// </summary>
        public static void SwapFilters(Filter a, Filter b) {
            int idx_a = filters.IndexOf(a);
            int idx_b = filters.IndexOf(b);
            if (idx_a != -1) {
                if (idx_b != -1) {
                    filters[idx_a] = b;
                    filters[idx_b] = a;
                }
            }
        }

        /// <summary>
        /// Same swap rule for parsers, with both index checks in one condition.
        /// </summary>
        public static void SwapEmailParsers(Parser a, Parser b) {
            int idx_a = parsers.IndexOf(a);
            int idx_b = parsers.IndexOf(b);
            if (idx_a != -1 && idx_b != -1) {
                parsers[idx_a] = b;
                parsers[idx_b] = a;
            }
        }

        /// <summary>
        /// Same swap rule for actions.
        /// </summary>
        public static void SwapActions(Action a, Action b) {
            int idx_a = actions.IndexOf(a);
            int idx_b = actions.IndexOf(b);
            if (idx_a != -1) {
                if (idx_b != -1) {
                    actions[idx_a] = b;
                    actions[idx_b] = a;
                }
            }
        }

        /// <summary>
        /// Tells whether adding or modifying the action would make it run itself again. No loop is reported at the moment.
        /// </summary>
        public static bool DetectIfThisActionChangeCausesALoop(Action action_to_be_added_or_modified) {
            return false;
        }

        /// <summary>
        /// Dispatches on the item's runtime kind to find what feeds it: a filter's source, a
        /// parser's input item, and, for actions, the items they run after. Sources and fields
        /// yield an empty list. The ActionHub test comes before the Action test, so a hub takes the
        /// hub branch. Single-parent lookups add their result even when it is null.
        /// </summary>
        public static List<Item> GetSourceItemsForThisItem(Item item) {
            List<Item> results = new List<Item>();
            if (item as Source != null) {
                //Only filters, parsers and actions have sources
                return results;
            }
            else if (item as Filter != null) {
                results.Add(GetSourceItemForThisFilter(item as Filter));
            }
            else if (item as Parser != null) {
                results.Add(GetSourceItemForThisEmailParser(item as Parser));
            }
            else if (item as ActionHub != null) {
                results.AddRange(GetSourceItemsForThisActionHub(item as ActionHub));
            }
            else if (item as Action != null) {
                results.AddRange(GetSourceItemsForThisAction(item as Action));
            }
            return results;
        }

        public static Source GetSourceItemForThisFilter(Filter email_filter) {
            // Looks the id up by absolute value and returns null when no item has it.
            object m = GetItemFromId(Math.Abs(email_filter.filters_email_from_the_email_source_id));
            if (m == null) {
                return null;
            }
            if (m.GetType().BaseType == typeof(Source)) {
                return m as Source;
            }
            return null;
        }

        public static Item GetSourceItemForThisEmailParser(Parser parser) {
            // Returns whatever item has the absolute value of the parser's reference, or null if
            // there is none.
            return GetItemFromId(Math.Abs(parser.applied_to_emails_from_emailsource_or_filter_id));
        }

        /// <summary>
        /// Looks up each run_after_these_items entry by absolute value and skips ids with no item,
        /// so the result can be shorter than the list.
        /// </summary>
        public static List<Item> GetSourceItemsForThisActionHub(ActionHub action_hub) {
            List<Item> items = new List<Item>();
            foreach (int x in action_hub.run_after_these_items) {
                Item m = GetItemFromId(Math.Abs(x));
                if (m != null) {
                    items.Add(m);
                }
            }
            return items;
        }

        /// <summary>
        /// Returns an empty list for an action whose run condition is NotSet, whose output
        /// reference is 0, or whose reference names no item. Otherwise a hub yields one entry per
        /// id in run_after_these_items, and any other action yields the single item its reference
        /// names.
        /// </summary>
        public static List<Item> GetSourceItemsForThisAction(Action action) {
            //The first application of an action depends on the processed email (Filter hits will be computed differently)
            List<Item> items = new List<Item>();
            if (action.run_condition == RunCondition.NotSet) {
                return items;
            }
            //Case for a common action.
            if (action.apply_to_output_from_id == 0) {
                return items;
            }
            if (GetItemFromId(Math.Abs(action.apply_to_output_from_id)) == null) {
                return items;
            }
            //Case for an action hub
            if (action as ActionHub != null) {
                if ((action as ActionHub).run_after_these_items != null) {
                    foreach (int x in (action as ActionHub).run_after_these_items) {
                        items.Add(GetItemFromId(x));
                    }
                }
            }
            else {
                items.Add(GetItemFromId(Math.Abs(action.apply_to_output_from_id)));
            }
            return items;
        }

        /// <summary>
        /// Entry point for the recursive walk, started with an empty visited list.
        /// </summary>
        public static List<FieldNameList> GetFieldNamesThatAnActionExpects(Item emailparser_item) {
            return GetFieldNamesThatAnActionExpectsAux(emailparser_item, new List<object>());
        }

        //If an action depends on some item it can only use certain fields which limit the expressions that this action
        //can use.
        //This method gets the field lists for all sources this action can use.
        //The visited list is added because we can have cycles between items.
        public static List<FieldNameList> GetFieldNamesThatAnActionExpectsAux(Item item, List<object> visited_items) {
            // Builds one FieldNameList for the item, then walks upstream through
            // GetSourceItemsForThisItem and appends the lists of every item reached, depth first.
            // For example, an action with a run condition on parser 4, which reads source 1,
            // yields the action's added fields, then parser 4's field names, then source 1's
            // returned fields. Visited items are compared by reference to stop cycles, yet an item
            // reached again still adds its own list once more. A null item yields an empty list.
            if (item == null) {
                return new List<FieldNameList>();
            }
            List<FieldNameList> field_lists = new List<FieldNameList>();
            //Instead of merging all lists into one global list this function will return 
            //a list per source because in a bigger document relations between fields will be able to be optimized
            //Only return sources that can be affected by actions; 
            if (item as Source != null) {
                // A source with no name is listed as Default, and its entries come from its own
                // ReturnedFields.
                FieldNameList fnl = new FieldNameList();
                if (((Source)item as Source).name == null || ((Source)item as Source).name.Length == 0) {
                    fnl.item_name = "Default";
                }
                else {
                    fnl.item_name = ((Source)item as Source).name;
                }
                fnl.field_list.AddRange(((Source)item as Source).ReturnedFields());
                fnl.item_id = ((Source)item as Source).id;
                field_lists.Add(fnl);
            }
            else if (item as Filter != null) {
                // A filter contributes its source's returned fields under the filter's name but
                // the source's id. If the source is missing, the method returns at once and walks
                // no further upstream.
                Source source = sources.FirstOrDefault(s => s.id == (item as Filter).filters_email_from_the_email_source_id);
                if (source == null) {
                    return field_lists;
                }
                FieldNameList fnl = new FieldNameList();
                fnl.item_name = (item as Filter).name;
                fnl.field_list.AddRange(source.ReturnedFields());
                fnl.item_id = source.id;
                field_lists.Add(fnl);
            }
            else if (item as Parser != null) {
                FieldNameList fnl = new FieldNameList();
                if ((item as Parser).name == null || (item as Parser).name.Length == 0) {
                    fnl.item_name = "Default";
                }
                else {
                    fnl.item_name = (item as Parser).name;
                }
                // A parser's entries are the names of all fields whose belongs_to_the_parser_id is
                // this parser's id, in collection order.
                fnl.field_list.AddRange(fields.Where(f => f.belongs_to_the_parser_id == (item as Parser).id).Select(f => f.name));
                fnl.item_id = (item as Parser).id;
                field_lists.Add(fnl);
            }
            else if (item as Field != null) {
                //Nothing here, if an expression is defined in a field then it needs a parser, the logic for the parser
                //will add the fields.
            }
            else if (item as Action != null) {
                Action action = item as Action;
                FieldNameList fnl = new FieldNameList();
                if ((item as Action).name == null || (item as Action).name.Length == 0) {
                    fnl.item_name = "Default";
                }
                else {
                    fnl.item_name = (item as Action).name;
                }
                // An action lists the fields it adds itself, via ActionGetAddedFields.
                fnl.field_list.AddRange(action.ActionGetAddedFields());
                fnl.item_id = (item as Action).id;
                field_lists.Add(fnl);
            }
            //Check the sources and add this fields
            if (item != null) {
                if (!visited_items.Exists(i => i == item)) {
                    visited_items.Add(item);
                    List<Item> sources_for_item = GetSourceItemsForThisItem(item);
                    if (sources_for_item != null) {
                        foreach (Item i in sources_for_item) {
                            field_lists.AddRange(GetFieldNamesThatAnActionExpectsAux(i, visited_items));
                        }
                    }
                }
            }
            return field_lists;
        }

        /// <summary>
        /// v4.5.1 and above have strings as part of the types of fields.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns>v4.4 == 44 v4.5 = 45</returns>
        private static int GetVersionOfXmlFile(string xml) {
            //All verisions from v4.5.1 will have this "v4.5.1"
            Regex version_tag_regex = new Regex(@"<config_file_format>v([0-9])\.([0-9])\.?.*?</config_file_format>", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            MatchCollection matches = version_tag_regex.Matches(xml);
            if (matches.Count != 1) {
                return 0;
            }
            if (matches[0].Groups.Count != 3) {
                return 0;
            }
            int major_num = int.Parse(matches[0].Groups[1].Value);
            int minor_num = int.Parse(matches[0].Groups[2].Value);
            return (major_num * 10) + minor_num;
        }

        /// <summary>
        /// Adds xsi:type to action and action hub opening tags and to the actions list, puts a
        /// newline after each closing action tag, then removes runs of newline characters at the
        /// start of lines. V50 later removes the newline after plain actions and the attribute on
        /// the actions list.
        /// </summary>
        private static string XmlConfig_V46(string xml) {
            return Regex.Replace(xml.Replace(
            "<EmailParserBackendApi.Model.Actions.Action>", "<EmailParserBackendApi.Model.Actions.Action xsi:type=\"Action\">")
            .Replace("<EmailParserBackendApi.Model.Actions.ActionHub>", "<EmailParserBackendApi.Model.Actions.ActionHub xsi:type=\"ActionHub\">")
            .Replace("</EmailParserBackendApi.Model.Actions.Action>", "</EmailParserBackendApi.Model.Actions.Action>\n")
            .Replace("</EmailParserBackendApi.Model.Actions.ActionHub>", "</EmailParserBackendApi.Model.Actions.ActionHub>\n")
            .Replace("<actions>", "<actions xsi:type=\"ArrayOfActionBase\">")
            , "^[\n\r]+", "", RegexOptions.Multiline);
        }

        /// <summary>
        /// Adds empty attachment conditions after every rfc5322 header condition, adds xsi:type
        /// attributes to filter and source elements, and renames list, flag and case-sensitivity
        /// elements. It then drops empty lines and rewrites filter conditions and field flags. Both
        /// is_case_sensitive and field_name_search_case_sensitive end up as is_case_sensitive_name.
        /// </summary>
        private static string XmlConfig_V50(string xml) {
            string result = xml;
            //Add attachment conditions
            result = result.Replace("</has_rfc5322_header_with_name_matches>",
                "</has_rfc5322_header_with_name_matches>\n" +
                "<has_attachment_with_content_type_matches></has_attachment_with_content_type_matches>\n" +
                "<has_attachment_with_filename_matches></has_attachment_with_filename_matches>");
            //Item hierarchy
            result = result.Replace(@"<EmailParserBackendApi.Model.Filters.Filter>",
                @"<EmailParserBackendApi.Model.Filters.Filter xsi:type=""Filter"">");
            // Reverts the newline V46 appended after each plain action closing tag and the
            // attribute V46 put on the actions list.
            result = result.Replace("</EmailParserBackendApi.Model.Actions.Action>\n", "</EmailParserBackendApi.Model.Actions.Action>");
            result = result.Replace("<actions xsi:type=\"ArrayOfActionBase\">", "<actions>");
            result = result.Replace(@"<EmailParserBackendApi.Model.Sources.GmailboxSource>",
                @"<EmailParserBackendApi.Model.Sources.GmailboxSource xsi:type=""GmailboxSource"">");
            result = result.Replace(@"<EmailParserBackendApi.Model.Sources.Pop3InboxSource>",
                @"<EmailParserBackendApi.Model.Sources.Pop3InboxSource xsi:type=""Pop3InboxSource"">");
            result = result.Replace(@"<EmailParserBackendApi.Model.Sources.Source>",
                @"<EmailParserBackendApi.Model.Sources.Source xsi:type=""Source"">");
            result = result.Replace(@"<EmailParserBackendApi.Model.Sources.OfficeMailboxSource>",
                @"<EmailParserBackendApi.Model.Sources.OfficeMailboxSource xsi:type=""OfficeMailboxSource"">");
            result = result.Replace("<field_list>", "<fields>");
            result = result.Replace("</field_list>", "</fields>");
            result = result.Replace("<is_var_for_further_expressions>", "<is_var_for_further_expressions_bool>");
            result = result.Replace("</is_var_for_further_expressions>", "</is_var_for_further_expressions_bool>");
            result = result.Replace(@"<EmailParserBackendApi.Model.Sources.ImapInboxSource>",
                @"<EmailParserBackendApi.Model.Sources.ImapInboxSource xsi:type=""ImapInboxSource"">");
            result = result.Replace("<is_case_sensitive>", "<is_case_sensitive_name>");
            result = result.Replace("</is_case_sensitive>", "</is_case_sensitive_name>");
            result = result.Replace("<field_name_search_case_sensitive>", "<is_case_sensitive_name>");
            result = result.Replace("</field_name_search_case_sensitive>", "</is_case_sensitive_name>");
            //Remove the empty lines
            result = Regex.Replace(result, @"^\s*$[\r\n]*", "", RegexOptions.Multiline);

            //Rewrite the conditions of every filter
            Regex regex_filters = new Regex(@"<EmailParserBackendApi\.Model\.Filters\.Filter[\S\s]*?</EmailParserBackendApi\.Model\.Filters\.Filter>");
            MatchCollection mc = regex_filters.Matches(result);
            if (mc.Count > 0) {
                Regex regex_filter = new Regex("(<subjec" + "t_matches>[\\S\\s]*?</subjec" + "t_matches>)");
                Regex regex_from = new Regex("(<fr" + "om_matches>[\\S\\s]*?</fr" + "om_matches>)");
                Regex regex_to = new Regex("(<t" + "o_matches>[\\S\\s]*?</t" + "o_matches>)");
                Regex regex_cc = new Regex("(<c" + "c_matches>[\\S\\s]*?</c" + "c_matches>)");
                Regex regex_bc = new Regex("(<b" + "cc_matches>[\\S\\s]*?</b" + "cc_matches>)");
                Regex regex_reply = new Regex("(<reply_t" + "o_matches>[\\S\\s]*?</reply_t" + "o_matches>)");
                Regex regex_content_type = new Regex("(<has_attachment_with_content_type_matches>[\\S\\s]*?</has_attachment_with_content_type_matches>)");
                foreach (Match match in mc) {
                    Match m_subject = regex_filter.Match(match.Value);
                    Match m_from = regex_from.Match(match.Value);
                    Match m_to = regex_to.Match(match.Value);
                    Match m_cc = regex_cc.Match(match.Value);
                    Match m_bcc = regex_bc.Match(match.Value);
                    Match m_reply = regex_reply.Match(match.Value);
                    Match m_content_type = regex_content_type.Match(match.Value);

                    string replacement = m_subject.Value + System.Environment.NewLine +
                        m_subject.Value + System.Environment.NewLine +
                        m_from.Value + System.Environment.NewLine +
                        m_to.Value + System.Environment.NewLine +
                        m_cc.Value + System.Environment.NewLine +
                        m_bcc.Value + System.Environment.NewLine +
                        m_reply.Value + System.Environment.NewLine +
                        m_content_type.Value + System.Environment.NewLine;
                    result = result.Replace(match.Value, replacement);
                }
            }
            //Fields without the variable flag get it from their old definition
            if (!result.Contains("<is_var_for_further_expressions_bool>") && !result.Contains("<is_var_for_further_expressions>")) {
                // Each Field element with an is_variable child is copied with an
                // is_var_for_further_expressions_bool element holding the same value inserted
                // right after its opening tag. Fields marked nil or deleted are left out of the
                // rebuilt list.
                Regex regex_field = new Regex(@"<Field>[\S\s]*?<is_variable>(?<is_variable>.*?)</is_variable>[\S\s]*?</Field>");
                MatchCollection field_matches = regex_field.Matches(result);
                StringBuilder fields_xml = new StringBuilder();
                foreach (Match field_match in field_matches) {
                    string is_variable = field_match.Groups["is_variable"].Value;
                    string field_xml = field_match.Value;
                    if (!field_xml.Contains("xsi:nil=\"true\"") && !field_xml.Contains("<deleted>true</deleted>")) {
                        fields_xml.AppendLine(field_xml.Replace("<Field>", "<Field>\n<is_var_for_further_expressions_bool>" + is_variable + "</is_var_for_further_expressions_bool>"));
                    }
                }
                // Each fields section is matched alone; the first one that holds fields gets them
                // all, later ones are emptied, and sections without fields stay as they are.
                int sections_with_fields = 0;
                result = Regex.Replace(result, @"<fields>[\S\s]*?</fields>", section => !section.Value.Contains("<Field>") ? section.Value : sections_with_fields++ == 0 ? "<fields>" + fields_xml.ToString() + "</fields>" : "<fields></fields>");
            }
            return result;
        }

        /// <summary>
        /// Both legacy type names map to the same field definition type; all other xsi:type values
        /// are untouched.
        /// </summary>
        private static string XmlConfig_V53(string xml) {
            //int regular_expression -> RegularExpressionFieldDefinition
            return xml.Replace("xsi:type=\"int\"", "xsi:type=\"RegularExpressionFieldDefinition\"")
                .Replace("xsi:type=\"regular_expression\"", "xsi:type=\"RegularExpressionFieldDefinition\"");
        }

        /// <summary>
        /// Renames the root element and several older element names, then moves groups and OAuth
        /// credentials out of the items into top-level lists. The root must be renamed first,
        /// because both moves insert before &lt;/SettingsFileModel&gt;; if that tag is absent,
        /// IndexOf returns -1 and Insert throws.
        /// </summary>
        private static string XmlConfig_V54(string xml) {
            string result = xml;
            result = result.Replace("<first_use_date>", "<creation_date>");
            result = result.Replace("</EmailParserSettings>", "</SettingsFileModel>");
            result = result.Replace("</first_use_date>", "</creation_date>");
            result = result.Replace("<EmailParserSettings>", "<SettingsFileModel>");
            result = result.Replace("<EmailParserBackendApi.Model.Parsers.RegexParser>", "<EmailParserBackendApi.Model.Parsers.Parser>");
            result = result.Replace("</EmailParserBackendApi.Model.Parsers.RegexParser>", "</EmailParserBackendApi.Model.Parsers.Parser>");
            result = result.Replace("<subject_filter>", "<subject_matches>");
            result = result.Replace("</subject_filter>", "</subject_matches>");
            result = result.Replace("<from_filter>", "<from_matches>");
            result = result.Replace("</from_filter>", "</from_matches>");
            result = result.Replace("<to_filter>", "<to_matches>");
            result = result.Replace("</to_filter>", "</to_matches>");

            //Move the groups defined inside the items to their own list
            Regex regex_groups = new Regex(@"<item_group>(?<group>[\S\s]*?)</item_group>");
            // Every item_group element becomes one ItemGroup entry, so items sharing a group
            // produce repeated entries; the load code later keeps the first of each number. The
            // originals are removed together with the whitespace after them.
            MatchCollection group_matches = regex_groups.Matches(result);
            StringBuilder groups_xml = new StringBuilder();
            groups_xml.AppendLine("<groups>");
            foreach (Match group_match in group_matches) {
                if (group_match.Groups["group"].Success) {
                    groups_xml.AppendLine("<ItemGroup>");
                    groups_xml.AppendLine(group_match.Groups["group"].Value);
                    groups_xml.AppendLine("</ItemGroup>");
                }
            }
            groups_xml.AppendLine("</groups>");
            Regex regex_remove_groups = new Regex(@"<item_group>[\S\s]*?</item_group>\s*");
            result = regex_remove_groups.Replace(result, "");
            int groups_index = result.IndexOf("</SettingsFileModel>");
            result = result.Insert(groups_index, groups_xml.ToString());

            //Move the credentials to their own list
            StringBuilder credentials_xml = new StringBuilder();
            // Credentials are cut out wherever they appear and reinserted as one oauth_credentials
            // list; when none are found, an empty list element is still added.
            Regex regex_credentials = new Regex(@"<OAuthStoreElement>[\S\s]*?</OAuthStoreElement>");
            MatchCollection credential_matches = regex_credentials.Matches(result);
            credentials_xml.AppendLine("<oauth_credentials>");
            foreach (Match credential_match in credential_matches) {
                credentials_xml.AppendLine(credential_match.Value);
            }
            credentials_xml.AppendLine("</oauth_credentials>");
            Regex regex_remove_credentials = new Regex(@"<OAuthStoreElement>[\S\s]*?</OAuthStoreElement>\s*");
            result = regex_remove_credentials.Replace(result, "");
            int credentials_index = result.IndexOf("</SettingsFileModel>");
            result = result.Insert(credentials_index, credentials_xml.ToString());

            result = result.Replace("<group_name>", "<name>");
            result = result.Replace("</group_name>", "</name>");
            result = result.Replace("<item_group_number>0</item_group_number>", "<group_number>0</group_number>");
            // Removes the xsi:type that V50 added to filter opening tags.
            result = result.Replace("<EmailParserBackendApi.Model.Filters.Filter xsi:type=\"Filter\">",
                "<EmailParserBackendApi.Model.Filters.Filter>");
            return result;
        }

        /// <summary>
        /// Maps older element and value names to concrete types. Generic Field and Parser elements
        /// become the regular expression variants, three older value_expression_type spellings
        /// become RegularExpression, JSonParser becomes JsonParser, and an empty xpath element
        /// becomes Xpath.
        /// </summary>
        private static string XmlConfig_V57(string xml) {
            return xml.Replace("<EmailParserBackendApi.Model.Fields.Field>",
                "<EmailParserBackendApi.Model.Fields.RegularExpressionFieldDefinition>")
                .Replace("</EmailParserBackendApi.Model.Fields.Field>",
                "</EmailParserBackendApi.Model.Fields.RegularExpressionFieldDefinition>")
                .Replace("<EmailParserBackendApi.Model.Parsers.Parser>",
                "<EmailParserBackendApi.Model.Parsers.RegularExpressionParser>")
                .Replace("</EmailParserBackendApi.Model.Parsers.Parser>",
                "</EmailParserBackendApi.Model.Parsers.RegularExpressionParser>")
                .Replace("<value_expression_type>regular_expression</value_expression_type>",
                "<value_expression_type>RegularExpression</value_expression_type>")
                .Replace("<value_expression_type>regex</value_expression_type>",
                "<value_expression_type>RegularExpression</value_expression_type>")
                .Replace("<value_expression_type>unknown</value_expression_type>",
                "<value_expression_type>RegularExpression</value_expression_type>")
                .Replace("<EmailParserBackendApi.Model.Parsers.JSonParser>",
                "<EmailParserBackendApi.Model.Parsers.JsonParser>")
                .Replace("</EmailParserBackendApi.Model.Parsers.JSonParser>",
                "</EmailParserBackendApi.Model.Parsers.JsonParser>")
                .Replace("<xpath/>", "<Xpath/>");
        }

        /// <summary>
        /// Renames online_mode to use_oauth2_authentication and keeps its value.
        /// </summary>
        private static string XmlConfig_V58(string xml) {
            string result = xml;
            result = result.Replace("<online_mode>", "<use_oauth2_authentication>");
            result = result.Replace("</online_mode>", "</use_oauth2_authentication>");
            return result;
        }

        private static string XmlConfig_V59(string xml) {
            //Create group id for items that don't have it
            return xml.Replace("</creation_date>",
                "</creation_date>\n" +
                "<group_number>0</group_number>");
        }

        private static string XmlConfig_V61(string xml) {
            string result = xml;
            //Replace boolean fields with actual boolean values in XML
            string[] bool_fields = new string[] { "test_input_text" };

            foreach (string bool_field in bool_fields) {
                // Each test_input_text element is matched lazily, from its opening tag to its
                // nearest closing tag, and the matches are examined one by one.
                Regex rountrip_issue = new Regex(@"<" + bool_field + @">[\S\s]*?</" + bool_field + ">");
                MatchCollection mc = rountrip_issue.Matches(result);
                foreach (Match match in mc) {
                    string m = match.Value;
                    Regex tag = new Regex(@"[<>]+(.+)/?[<>/]+");
                    Match tag_match = tag.Match(m);
                    if (tag_match.Success) {
                        if (tag_match.Groups.Count == 3) {
                            string tag_group_1 = tag_match.Groups[1].Value;
                            string tag_whole = tag_match.Groups[2].Value;
                            if (tag_whole.Contains("/")) {//Then its cause the test matched also the end tag
                                continue;
                            }
                            string new_tag_string = tag_whole.Substring(0, tag_whole.Length - 2);
                            result = result.Replace(tag_whole, new_tag_string + "/>");
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Converts a MailBee message to System.Net.Mail. Empty entries are removed from the four
        /// recipient lists first, ignoring failures, and then the library conversion is tried. If
        /// that throws, a plain-text message is rebuilt from sender, subject, plain body and
        /// recipients. If the rebuild throws partway, the message filled so far is returned, so
        /// callers may get one missing some parts.
        /// </summary>
        public static System.Net.Mail.MailMessage ConvertToSystemNetMailMessage(MailBee.Mime.MailMessage email_mailbee) {

            System.Net.Mail.MailMessage msg = null;
            try {
                try {
                    email_mailbee.To.Remove("");
                    email_mailbee.Cc.Remove("");
                    email_mailbee.Bcc.Remove("");
                    email_mailbee.ReplyTo.Remove("");
                }
                catch { }
                msg = email_mailbee.ConvertToSystemNetMail();
            }
            catch {
                try {
                    msg = new System.Net.Mail.MailMessage();
                    msg.From = new System.Net.Mail.MailAddress(email_mailbee.From.Email, email_mailbee.From.DisplayName);
                    msg.Subject = email_mailbee.Subject;
                    msg.Body = email_mailbee.BodyPlainText;
                    msg.IsBodyHtml = false;
                    foreach (MailBee.Mime.EmailAddress rec in email_mailbee.To) {
                        msg.To.Add(new System.Net.Mail.MailAddress(rec.Email, rec.DisplayName));
                    }
                    foreach (MailBee.Mime.EmailAddress rec in email_mailbee.Cc) {
                        msg.CC.Add(new System.Net.Mail.MailAddress(rec.Email, rec.DisplayName));
                    }
                    foreach (MailBee.Mime.EmailAddress rec in email_mailbee.Bcc) {
                        msg.Bcc.Add(new System.Net.Mail.MailAddress(rec.Email, rec.DisplayName));
                    }
                    foreach (MailBee.Mime.EmailAddress rec in email_mailbee.ReplyTo) {
                        msg.ReplyToList.Add(new System.Net.Mail.MailAddress(rec.Email, rec.DisplayName));
                    }
                }
                catch {
                    //Malformed email that can't be decomposed in a system.net.
                }
            }
            return msg;
        }

        /// <summary>
        /// Returns a lazy query over the live filters collection, evaluated only when enumerated,
        /// so it reflects filters added or removed before then.
        /// </summary>
        public static IEnumerable<Filter> GetFiltersForSource(int id) {
            return filters.Where(f => f.filters_email_from_the_email_source_id == id);
        }

        /// <summary>
        /// Clears the target first and then adds every element of the source sequence, so the
        /// target collection object stays the same. A null sequence throws after the clear and
        /// leaves the target empty.
        /// </summary>
        private static void Update<L>(SynchronizedCollection<L> items, IEnumerable<L> source_of_items) {
            items.Clear();
            foreach (L item in source_of_items) {
                items.Add(item);
            }
        }

        //Not the most elegant way to solve the problem but since configuration loading is quest for lost time may it's ok
        public static void DebugClearItemsCache() {
            // Calls OnFinishedProcessingABatchOfEmails on every source, filter, parser, field and
            // action, in that order; groups and credentials are not touched.
            foreach (var s in ItemsStore.sources) {
                s.OnFinishedProcessingABatchOfEmails();
            }
            foreach (var s in ItemsStore.filters) {
                s.OnFinishedProcessingABatchOfEmails();
            }
            foreach (var s in ItemsStore.parsers) {
                s.OnFinishedProcessingABatchOfEmails();
            }
            foreach (var s in ItemsStore.fields) {
                s.OnFinishedProcessingABatchOfEmails();
            }
            foreach (var s in ItemsStore.actions) {
                s.OnFinishedProcessingABatchOfEmails();
            }
        }

        /// <summary>
        /// Holds two integers and a TipoRelacion value, all as public fields; the constructor
        /// defaults the relation to FlujoNormal, value 0.
        /// </summary>
        public class TuplaEnteros {
            public int a;
            public int b;
            public TipoRelacion tipo_relacion;
            public enum TipoRelacion {
                FlujoNormal = 0,
                CondicionCorrecta = 1,
                Error = 2
            }
            public TuplaEnteros(int a_param, int b_param, TipoRelacion tipo_relacion_param = TipoRelacion.FlujoNormal) {
                a = a_param;
                b = b_param;
                tipo_relacion = tipo_relacion_param;
            }
        }
    }
}
