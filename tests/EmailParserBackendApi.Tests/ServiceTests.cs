using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Actions;
using EmailParserBackendApi.Model.Fields;
using EmailParserBackendApi.Model.Parsers;
using EmailParserBackendApi.Model.Sources;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// The service operations for items, groups, settings files, logs and output, called in-process
    /// as the WCF dispatcher would.
    /// </summary>
    public class ServiceTests
    {
        private readonly Api.Service service;

        public ServiceTests()
        {
            TestEnvironment.EnsureInitialized();
            ItemsStore.sources.Clear();
            ItemsStore.filters.Clear();
            ItemsStore.parsers.Clear();
            ItemsStore.fields.Clear();
            ItemsStore.actions.Clear();
            ItemsStore.groups.Clear();
            service = new Api.Service() { settings_not_saved_flag = new ManualResetEvent(false) };
        }

        private List<EventType> EventsSince(PairOfHistoryIds ids)
        {
            return service.GetOutputAndEvents(ids.events_history_id, ids.output_history_id).event_list.Select(e => e.ev.event_type).ToList();
        }

        private SourceFileSystemFolder AddSourceWithParserFieldAndActions()
        {
            var source = new SourceFileSystemFolder() { id = service.GetNewId(), name = "source", folder_path = TestEnvironment.NewFolder("service_source"), enabled = false };
            var parser = new Parser() { id = service.GetNewId(), name = "parser", applied_to_emails_from_emailsource_or_filter_id = source.id };
            var field = new FieldRegExp() { id = service.GetNewId(), name = "total", expression = "Total:  (?<total>\\d+)", belongs_to_the_parser_id = parser.id, get_field_from = "#body_text" };
            service.AddItems(ListType.sources, new List<Item>() { source }, -1);
            service.AddItems(ListType.parsers, new List<Item>() { parser }, -1);
            service.AddItems(ListType.fields, new List<Item>() { field }, -1);
            service.AddItems(ListType.actions, new List<Item>()
            {
                new ActionTXT() { id = service.GetNewId(), name = "first", apply_to_output_from_id = parser.id, run_condition = RunCondition.AfterAction },
                new ActionCSV() { id = service.GetNewId(), name = "second", apply_to_output_from_id = parser.id, run_condition = RunCondition.AfterAction },
                new ActionStaticFields() { id = service.GetNewId(), name = "third", apply_to_output_from_id = parser.id, run_condition = RunCondition.AfterAction }
            }, -1);
            return source;
        }

        [Fact]
        public void ItemsAndGroupsOperationsChangeTheListsAndRaiseTheirEvents()
        {
            var ids = service.GetOutputAndEventsLastHistoryIds();
            var source = AddSourceWithParserFieldAndActions();
            Assert.Equal(Enumerable.Repeat(EventType.item_added, 6), EventsSince(ids));
            Assert.True(service.settings_not_saved_flag.WaitOne(0));

            ids = service.GetOutputAndEventsLastHistoryIds();
            var renamed = (Source)service.GetItem(source.id);
            renamed.name = "renamed source";
            service.UpdateItems(new List<Item>() { renamed });
            service.MoveItems2(ListType.actions, new List<int>() { 2 }, 0);
            service.SwapItems(ListType.actions, new List<SwapPair>() { new SwapPair() { index_a = 1, index_b = 2 } });
            service.MoveItems(ListType.actions, new List<MovePair>() { new MovePair() { old_index = 0, new_index = 2 } });
            service.SetGroupList(new List<ItemGroup>() { new ItemGroup() { number = 0, name = "General" }, new ItemGroup() { number = 1, name = "Invoices" } });
            service.DeleteItems(new List<int>() { ItemsStore.actions[0].id });
            var events = EventsSince(ids);

            Assert.Equal("renamed source", service.GetList(ListType.sources).Single().name);
            Assert.Equal(new[] { "first", "third" }, service.GetList(ListType.actions).Select(a => a.name));
            Assert.Equal(new[] { "General", "Invoices" }, service.GetGroupsList().Select(g => g.name));
            Assert.Equal(EventType.item_updated, events.First());
            Assert.Contains(EventType.item_moved, events);
            Assert.Equal(EventType.item_removed, events.Last());
            Assert.Equal(new[] { source.id }, service.GetItemsStatus(new List<int>() { source.id }).Select(s => s.id));
            Assert.Contains("total", service.GetFieldNamesGeneratedByPreviousItems(ItemsStore.actions[0].id).SelectMany(l => l.field_list));
            Assert.Contains(Email.UID_FIELD, service.GetFieldNamesGeneratedByPreviousItems(ItemsStore.actions[0].id).SelectMany(l => l.field_list));
        }

        [Fact]
        public void AddItemsRefusesAnItemOfAnotherListAndAnIdInUse()
        {
            var source = AddSourceWithParserFieldAndActions();
            Assert.Throws<FaultException>(() => service.AddItems(ListType.parsers, new List<Item>() { new ActionTXT() { id = service.GetNewId() } }, -1));
            Assert.Throws<FaultException>(() => service.AddItems(ListType.sources, new List<Item>() { new SourceFileSystemFolder() { id = source.id } }, -1));
            Assert.Single(service.GetList(ListType.sources));
        }

        [Fact]
        public void SettingsFileIsSavedDownloadedUploadedAndLoadedBack()
        {
            var source = AddSourceWithParserFieldAndActions();
            source.enabled = true;
            service.SaveToEPSettingsFile();
            var saved = new MemoryStream();
            FileChunk chunk;
            do
            {
                chunk = service.DownloadEPSettingsFile(saved.Length, 100);
                saved.Write(chunk.chunk_byte_array, 0, chunk.chunk_byte_array.Length);
            }
            while (saved.Length < chunk.total_file_size);

            ItemsStore.sources.Clear();
            ItemsStore.actions.Clear();
            byte[] data = saved.ToArray();
            Assert.Throws<FaultException>(() => service.UploadSettingsFile(data, data.Length - 10, 20, data.Length));
            for (int offset = 0; offset < data.Length; offset += 100)
            {
                int size = Math.Min(100, data.Length - offset);
                service.UploadSettingsFile(data.Skip(offset).Take(size).ToArray(), offset, size, data.Length);
            }
            var ids = service.GetOutputAndEventsLastHistoryIds();
            service.LoadEPSettingsFile(true);

            Assert.Equal(EventType.lists_reset, EventsSince(ids).Single());
            Assert.False(((Source)service.GetList(ListType.sources).Single()).enabled);
            Assert.Equal(new[] { "first", "second", "third" }, service.GetList(ListType.actions).Select(a => a.name));
            // Values keep their runs of spaces through the export.
            Assert.Equal("Total:  (?<total>\\d+)", ((FieldRegExp)service.GetList(ListType.fields).Single()).expression);
            Assert.Equal(Path.Combine(TestEnvironment.app_data_folder, "EmailParser", Assembly.GetEntryAssembly().GetName().Version.ToString()),
                service.GetSettingsPath().Replace('\\', '/'));
        }

        [Fact]
        public void OutputEventsAndLogSnapshotReportWhatHappenedSinceTheGivenIds()
        {
            service.SetDebugMode(true);
            Assert.True(service.GetDebugMode());
            OutputHandler.SendMessage("before the ids");
            var ids = service.GetOutputAndEventsLastHistoryIds();
            OutputHandler.SendMessage("after the ids");
            var output = service.GetOutputAndEvents(ids.events_history_id, ids.output_history_id).output_list;
            Assert.DoesNotContain(output, m => m.content.Contains("before the ids"));
            Assert.Contains(output, m => m.content.Contains("after the ids"));

            LogHandler.Flush();
            int snapshot = service.CreateLogSnapshot();
            var log = new MemoryStream();
            FileChunk chunk;
            do
            {
                chunk = service.DownloadLogSnapshot(snapshot, log.Length, 4096);
                log.Write(chunk.chunk_byte_array, 0, chunk.chunk_byte_array.Length);
            }
            while (log.Length < chunk.total_file_size);
            Assert.Contains("after the ids", System.Text.Encoding.UTF8.GetString(log.ToArray()));
            Assert.InRange(service.GetUpTime(), 0, 1);
            service.SetDebugMode(false);
        }

        [Fact]
        public void FailingSourceIsRestartedByTheProgramsSourceFixer()
        {
            var source = AddSourceWithParserFieldAndActions();
            source.enabled = true;
            for (int i = 0; i < 4; i++)
                source.consecutive_check_for_new_email_errors.Increment();

            // One pass of the fixer; the exit flag ends its wait for the next pass.
            ExitProcessFlag.exit_process_flag.Set();
            try
            {
                typeof(Api.Service).Assembly.GetType("EmailParserBackendApi.Program").GetMethod("FixBrokenEmailSources", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            finally
            {
                ExitProcessFlag.exit_process_flag.Reset();
            }
            Assert.NotSame(source, ItemsStore.sources.Single());
            Assert.Equal(source.id, ItemsStore.sources.Single().id);
        }
    }
}
