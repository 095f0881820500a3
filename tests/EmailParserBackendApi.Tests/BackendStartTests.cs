using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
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
    /// Starts email_parser_api.exe as its users do, each run in an application domain of its own
    /// (its own statics), and stops it with the Exit operation.
    /// </summary>
    public class BackendStartTests
    {
        public BackendStartTests()
        {
            TestEnvironment.EnsureInitialized();
        }

        [Fact]
        public void StartsWithSavedSettingsSavesChangesAndExitsWithZero()
        {
            string folder = TestEnvironment.NewFolder("start_source");

            // First start: no settings yet. A change through the service is saved by the program.
            var first = BackendRun.Start();
            Assert.True(first.Get<bool>("host_opened"));
            first.Call(nameof(AddItemsThroughTheService), folder);
            Thread.Sleep(4000);
            Assert.Equal(0, first.Exit());

            // Second start: the saved settings are loaded back unchanged.
            var second = BackendRun.Start();
            second.Call(nameof(ReadItemsThroughTheService), "");
            Assert.Equal("folder source|" + folder + "|parser|name_field|Name: (?<name_field>\\w+)|txt action|[[name_field]]", second.Get<string>("items"));
            Assert.Equal("1:Main group", second.Get<string>("groups"));
            Assert.True(second.Get<bool>("debug_mode"));
            Assert.Equal(0, second.Exit());

            string log = File.ReadAllText(Path.Combine(TestEnvironment.app_data_folder, "Alvavo", "6.1.0.0", "Alvavo_log.txt"));
            Assert.Contains("Exit called", log);
        }

        public static void AddItemsThroughTheService()
        {
            var service = BackendRun.Service();
            string folder = (string)AppDomain.CurrentDomain.GetData("argument");
            var source = new SourceFileSystemFolder() { id = service.GetNewId(), name = "folder source", folder_path = folder, enabled = false, group_number = 1 };
            var parser = new Parser() { id = service.GetNewId(), name = "parser", applied_to_emails_from_emailsource_or_filter_id = source.id, group_number = 1 };
            var field = new FieldRegExp() { id = service.GetNewId(), name = "name_field", expression = "Name: (?<name_field>\\w+)", belongs_to_the_parser_id = parser.id, get_field_from = "#body_text" };
            var action = new ActionTXT() { id = service.GetNewId(), name = "txt action", apply_to_output_from_id = parser.id, TXT_file_path = Path.Combine(folder, "out.txt"), text_template = "[[name_field]]", group_number = 1 };
            service.SetGroupList(new List<ItemGroup>() { new ItemGroup() { number = 1, name = "Main group" } });
            service.AddItems(ListType.sources, new List<Item>() { source });
            service.AddItems(ListType.parsers, new List<Item>() { parser });
            service.AddItems(ListType.fields, new List<Item>() { field });
            service.AddItems(ListType.actions, new List<Item>() { action });
            service.SetDebugMode(true);
        }

        public static void ReadItemsThroughTheService()
        {
            var service = BackendRun.Service();
            var source = (SourceFileSystemFolder)service.GetList(ListType.sources).Single();
            var parser = (Parser)service.GetList(ListType.parsers).Single();
            var field = (FieldRegExp)service.GetList(ListType.fields).Single();
            var action = (ActionTXT)service.GetList(ListType.actions).Single();
            AppDomain.CurrentDomain.SetData("items", string.Join("|", source.name, source.folder_path, parser.name, field.name, field.expression, action.name, action.text_template));
            AppDomain.CurrentDomain.SetData("groups", string.Join(",", service.GetGroupsList().Select(g => g.number + ":" + g.name)));
            AppDomain.CurrentDomain.SetData("debug_mode", service.GetDebugMode());
        }
    }

    /// <summary>
    /// email_parser_api.exe running in an application domain of its own.
    /// </summary>
    public class BackendRun
    {
        private AppDomain domain;
        private Task<int> main;

        public static BackendRun Start()
        {
            string folder = Path.GetDirectoryName(typeof(BackendRun).Assembly.Location);
            string exe = Path.Combine(folder, "email_parser_api.exe");
            var setup = new AppDomainSetup() { ApplicationBase = folder, ConfigurationFile = exe + ".config" };
            var run = new BackendRun() { domain = AppDomain.CreateDomain("backend " + Guid.NewGuid().ToString("N"), null, setup) };
            run.main = Task.Run(() => run.domain.ExecuteAssembly(exe));
            for (int i = 0; i < 100 && !run.Get<bool>("host_opened"); i++)
            {
                Thread.Sleep(200);
                run.domain.DoCallBack(ReadHostState);
            }
            return run;
        }

        public T Get<T>(string name)
        {
            object value = domain.GetData(name);
            return value == null ? default(T) : (T)value;
        }

        public void Call(string test_method, string argument)
        {
            domain.SetData("argument", argument);
            domain.DoCallBack((CrossAppDomainDelegate)Delegate.CreateDelegate(typeof(CrossAppDomainDelegate), typeof(BackendStartTests).GetMethod(test_method)));
        }

        /// <summary>Calls the Exit operation and returns the program's exit code.</summary>
        public int Exit()
        {
            domain.DoCallBack(() => Service().Exit());
            Assert.True(main.Wait(30000));
            // The domain is not unloaded: Mono can crash unloading a domain that used native code.
            return main.Result;
        }

        /// <summary>The program's own service object, inside its domain.</summary>
        public static Api.Service Service()
        {
            return (Api.Service)ProgramField("service_implementation");
        }

        private static void ReadHostState()
        {
            var host = ProgramField("service_host") as ServiceHost;
            AppDomain.CurrentDomain.SetData("host_opened", host != null && host.State == CommunicationState.Opened);
        }

        private static object ProgramField(string name)
        {
            return typeof(Api.Service).Assembly.GetType("EmailParserBackendApi.Program").GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }
    }
}
