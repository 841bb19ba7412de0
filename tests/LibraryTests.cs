/*
 * xUnit tests of the library through the in-memory store and a logging printer model. They cover
 * per-machine storage of parameters, merging and notification, change detection in
 * ParameterDictionary, and how connection settings drive connection status. They also check the
 * machine id, the default Request answer, the JSON and date helpers, and NotificationObject's
 * expression-based raise. Every test builds its own store, so no state carries over from one test
 * to the next. Change builds the change objects, and RowText reads the raw stored text back for
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using BrivaVo.Common.Interface;
using BrivaVo.Common.Utility;
using Stubs;
using Xunit;

namespace BrivaVo.Common.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// A valid id; MachineIdAndBaseRequest shows that removing the first hyphen or appending
        /// one character makes IsCorrectMachineID false.
        /// </summary>
        private const string Id = "AB-12-XYZ1234";

        /// <summary>
        /// The optional time lets a test pin changedatetime, so the notified JSON and a repeated
        /// change can be compared exactly.
        /// </summary>
        private static JObject Change(string key, JToken value, DateTimeOffset? at = null)
        {
            return new JObject() { ["key"] = key, ["value"] = value, ["changedatetime"] = at ?? DateTimeOffset.Now };
        }

        /// <summary>
        /// Selects rows whose Machineid column equals the id. Assert.Single fails when there are
        /// none or several, so this also checks there is exactly one row per machine, and it
        /// returns that row's Parameter column as text.
        /// </summary>
        private static string RowText(ILocalResourceAccessor store, string machineid)
        {
            var particular = new ResourceList();
            particular.Data.Add(new ResourceList.Resource() { Title = "Machineid", DataType = "TEXT", Data = machineid });
            var row = Assert.Single(store.ReadData("PRINTER_PARAMETER", particular).Result);
            return (string)row.Data.Find(resource => resource.Title == "Parameter")!.Data!;
        }

        /// <summary>
        /// Every hook appends to Log. The test adds PropertyChanged events to the same list, so one
        /// list records the order of hooks and events together.
        /// </summary>
        private class TestPrinter : PrinterModel
        {
            public readonly List<string> Log = new List<string>();

            public TestPrinter(string machineID, ILocalResourceAccessor accessor)
                : base(machineID, _ => true, accessor, _ => Task.FromResult(true), _ => Task.FromResult<JObject?>(null)) { }

            public override bool SetPort(object port) { Port = port; return true; }
            public override object GetPort() => Port;
            public override void ProcessSocketCommand(SocketCommand command) { }
            /// <summary>
            /// Including the ConnectionSettings value shows whether the new setting is already
            /// stored when the hook runs.
            /// </summary>
            protected override void UpdateConnectionSettings(PrinterConnectSettingsEnum connectionSettings) => Log.Add("settings " + connectionSettings + " stored " + ConnectionSettings);
            protected override void PrinterParameterChanged(JObject json) => Log.Add("parameter " + json.ToString(Newtonsoft.Json.Formatting.None));
            protected override void UpdateDisplayStatus() => Log.Add("display");
        }

        /// <summary>
        /// Each CreateData is delayed 100 ms, so the row Initialize creates may still be pending
        /// when the next change is made.
        /// </summary>
        private class SlowCreateStore : MemoryResourceAccessor
        {
            public override async Task<bool> CreateData(string title, ResourceList resourceLists)
            {
                await Task.Delay(100);
                return await base.CreateData(title, resourceLists);
            }
        }

        private class Named : NotificationObject
        {
            public string Name { get; set; } = string.Empty;
            public void RaiseName() => RaisePropertyChanged(() => Name);
            /// <summary>
            /// The lambda body is a string concatenation, not a member access, so no property name
            /// can be taken from it.
            /// </summary>
            public void RaiseNotMember() => RaisePropertyChanged(() => Name + "!");
        }

        [Fact]
        public void ParametersAreStoredPerMachineAndLoadedBack()
        {
            var store = new MemoryResourceAccessor();
            var first = new PrinterParameter(() => Id, store);
            first.Initialize();
            // On an empty store, Initialize gives an empty object both in memory and in the newly
            // created row.
            Assert.Equal("{}", first.GetParameterJsonString());
            Assert.Equal("{}", RowText(store, Id));

            first.SetParameter(Change("speed", 3));
            first.SetParameter(Change("head", new JObject() { ["t"] = 40 }));

            var second = new PrinterParameter(() => Id, store);
            second.Initialize();
            Assert.Equal("{\"speed\":3,\"head\":{\"t\":40}}", second.GetParameterJsonString());
            // An object value comes back as a JObject, not as text.
            Assert.IsType<JObject>(second.GetParameter("head"));

            var other = new PrinterParameter(() => "CD-34-XYZ5678", store);
            other.Initialize();
            // A different machine id reads no row of the first, so it starts empty.
            Assert.Equal("{}", other.GetParameterJsonString());

            var slow = new SlowCreateStore();
            var early = new PrinterParameter(() => Id, slow);
            early.Initialize();
            early.SetParameter(Change("speed", 3));
            // The change made right after Initialize must still be stored even though row creation
            // is delayed.
            Assert.Equal("{\"speed\":3}", RowText(slow, Id));
        }

        [Fact]
        public void SetParameterMergesNotifiesAndSaves()
        {
            var store = new MemoryResourceAccessor();
            var parameter = new PrinterParameter(() => Id, store);
            parameter.Initialize();
            var heard = new List<string>();
            JObject? json = null;
            parameter.AddNotificationFunction(j => { json = j; heard.Add("json"); });
            parameter.PropertyChanged += (_, e) => heard.Add(e.PropertyName!);

            var at = new DateTimeOffset(2026, 12, 13, 10, 0, 0, TimeSpan.FromHours(9));
            parameter.SetParameter(Change("speed", 5, at));
            // Notification functions run before PropertyChanged, and the event carries the key as
            // the property name.
            Assert.Equal(new[] { "json", "speed" }, heard);
            Assert.Equal("speed", (string?)json!["key"]);
            Assert.Equal(5, (int)json["value"]!);
            Assert.Equal(at.ToString("o"), json["changedatetime"]!.Value<DateTimeOffset>().ToString("o"));

            heard.Clear();
            // The same value at the same time changes nothing, so nothing is heard.
            parameter.SetParameter(Change("speed", 5, at));
            Assert.Empty(heard);

            parameter.SetParameter(Change("m", JObject.Parse("{\"a\":1,\"l\":[1,2]}")));
            parameter.SetParameter(Change("m", JObject.Parse("{\"b\":2,\"l\":[2,3]}")));
            // Merge trace: {a:1,l:[1,2]} then {b:2,l:[2,3]} gives a:1, l [1,2,3] with 2 kept once,
            // and b:2. The stored row holds the same merged object.
            var merged = JObject.Parse("{\"a\":1,\"l\":[1,2,3],\"b\":2}");
            Assert.True(JToken.DeepEquals(merged, (JObject)parameter.GetParameter("m")!));
            Assert.True(JToken.DeepEquals(merged, JObject.Parse(RowText(store, Id))["m"]));

            Assert.Throws<InvalidDataException>(() => parameter.SetParameter(new JObject() { ["value"] = 1 }));
            Assert.Throws<InvalidDataException>(() => parameter.SetParameter(Change("", 1)));
            Assert.Null(parameter.GetParameter("unknown"));
        }

        [Fact]
        public void ParameterDictionaryNotifiesOnlyOnChangingAdd()
        {
            var dictionary = new ParameterDictionary<string, object?>();
            var heard = new List<string>();
            dictionary.PropertyChanged += (_, e) => heard.Add(e.PropertyName!);

            dictionary.Add("a", 1L);
            dictionary.Add("a", 2L, DateTimeOffset.Now);
            // A new key notifies, and so does a different value given with a time.
            Assert.Equal(new[] { "a", "a" }, heard);

            dictionary.Add("a", 2L, DateTimeOffset.Now);
            dictionary["a"] = 3L;
            dictionary.Add("a", 4L);
            // Neither the same value with a time, the indexer, nor Add without a time on an
            // existing key notifies; still, the last Add does store 4.
            Assert.Equal(2, heard.Count);
            Assert.Equal(4L, dictionary["a"]);
        }

        [Fact]
        public void PrinterModelFollowsSettingsAndParameters()
        {
            var printer = new TestPrinter(Id, new MemoryResourceAccessor());
            printer.PropertyChanged += (_, e) => printer.Log.Add("changed " + e.PropertyName);

            printer.ConnectionSettings = PrinterConnectSettingsEnum.LOADING;
            Assert.Equal(PrinterConnectStatusEnum.DISCONNECTED, printer.ConnectionStatus);
            // Expected order: status change event, then the hook (which already sees LOADING
            // stored), then the settings change event.
            Assert.Equal(new[] { "changed ConnectionStatus", "settings LOADING stored LOADING", "changed ConnectionSettings" }, printer.Log);

            printer.ConnectionSettings = PrinterConnectSettingsEnum.REGISTERED;
            printer.ConnectionStatus = PrinterConnectStatusEnum.CONNECTED;
            printer.ConnectionSettings = PrinterConnectSettingsEnum.VIEWONLY;
            // VIEWONLY leaves an existing CONNECTED status alone.
            Assert.Equal(PrinterConnectStatusEnum.CONNECTED, printer.ConnectionStatus);
            printer.ConnectionSettings = PrinterConnectSettingsEnum.REGISTERED;
            printer.ConnectionSettings = PrinterConnectSettingsEnum.IGNORE;
            Assert.Equal(PrinterConnectStatusEnum.NOCONNECTION, printer.ConnectionStatus);

            printer.Parameter.Initialize();
            // Clearing the log drops earlier entries, so only the entries for this one change are
            // compared.
            printer.Log.Clear();
            printer.Parameter.SetParameter(Change("speed", 5, new DateTimeOffset(2026, 12, 13, 10, 0, 0, TimeSpan.Zero)));
            // A change passes its JSON to PrinterParameterChanged, and UpdateDisplayStatus
            // follows.
            Assert.Equal(new[] { "parameter {\"key\":\"speed\",\"value\":5,\"changedatetime\":\"2026-12-13T10:00:00+00:00\"}", "display" }, printer.Log);
        }

        [Fact]
        public async Task MachineIdAndBaseRequest()
        {
            var store = new MemoryResourceAccessor();
            var printer = new TestPrinter(Id, store);
            Assert.True(printer.IsCorrectMachineID());
            Assert.False(new TestPrinter("AB12-XYZ1234", store).IsCorrectMachineID());
            Assert.False(new TestPrinter(Id + "X", store).IsCorrectMachineID());
            Assert.False(printer.IsValidModel("model", "1.0"));

            var answer = new TaskCompletionSource<(bool, JObject)>();
            // The base Request returns false but still calls back with false and reason -1. The
            // 5-second WaitAsync makes the test fail instead of hang if the callback never comes.
            Assert.False(printer.Request(new JObject(), (ok, json) => answer.SetResult((ok, json))));
            var (ok, json) = await answer.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.False(ok);
            Assert.Equal(-1, (int)json["reason"]!);
        }

        [Fact]
        public void JsonParserReadsJson()
        {
            Assert.True("{\"a\":1}".IsJson<JObject>());
            Assert.False("{\"a\":".IsJson<JObject>());
            // Truncated text and a JSON null both count as not a JObject.
            Assert.False("null".IsJson<JObject>());

            var request = JsonParser.FromObject<RequestJsonModel>("{\"key\":2,\"value\":{}}");
            Assert.Equal(RequestJsonModel.REQUEST_KEYS.COMMAND, request!.Key);

            var parsed = JsonParser.DeserializeObject<JObject>("{\"t\":\"2026-12-13T10:20:30+09:00\"}", true);
            // With true, a date string comes back as a DateTimeOffset that keeps its +09:00
            // offset.
            var value = Assert.IsType<DateTimeOffset>(((JValue)parsed!["t"]!).Value);
            Assert.Equal(TimeSpan.FromHours(9), value.Offset);
        }

        [Fact]
        public void DateTimeFormats()
        {
            var at = new DateTimeOffset(2026, 12, 13, 10, 20, 30, 700, TimeSpan.FromHours(9));
            // The 700 ms part is dropped from the formatted text.
            Assert.Equal("2026-12-13T10:20:30+09:00", at.DatetimeStrFormat());
            Assert.Equal("2026-12-13", at.DateStrFormat());
            Assert.Equal(0, Utility.DateTime.NowSec().Ticks % TimeSpan.TicksPerSecond);
        }

        [Fact]
        public void NotificationObjectRaisesMemberName()
        {
            var named = new Named();
            // With no subscriber this raise is expected not to throw; the same call throws
            // ArgumentException once a handler is attached.
            named.RaiseNotMember();
            var heard = new List<string>();
            named.PropertyChanged += (_, e) => heard.Add(e.PropertyName!);
            named.RaiseName();
            Assert.Equal(new[] { "Name" }, heard);
            Assert.Throws<ArgumentException>(() => named.RaiseNotMember());
        }
    }
}
