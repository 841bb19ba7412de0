/*
 * Builds a minimal one-model printer on an in-memory store and drives it through the library's
 * main paths. It sets a port and records parameter changes, one of them a second change to the
 * same object key. A second model with the same machine id then loads the saved parameters back.
 * The run switches connection settings, checks the machine id, and finally tries a change without
 * a key, printing the InvalidDataException it catches.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using BrivaVo.Common;
using BrivaVo.Common.Interface;
using Stubs;

namespace Example
{
    /// <summary>
    /// 一機種分の最小のプリンタモデル
    /// </summary>
    public class SamplePrinter : PrinterModel
    {
        /// <summary>
        /// The three delegates handed to the base accept any argument: one returns true, one a
        /// completed true task, one a completed null JObject.
        /// </summary>
        public SamplePrinter(string machineID, ILocalResourceAccessor accessor)
            : base(machineID, _ => true, accessor, _ => Task.FromResult(true), _ => Task.FromResult<JObject?>(null)) { }

        /// <summary>
        /// Any object is stored as the port with no check, and success is always reported.
        /// </summary>
        public override bool SetPort(object port) { Port = port; return true; }
        public override object GetPort() { return Port; }
        public override void ProcessSocketCommand(SocketCommand command) { }
        /// <summary>
        /// These three overrides only print, so the console output shows when and in what order the
        /// base class calls them.
        /// </summary>
        protected override void UpdateConnectionSettings(PrinterConnectSettingsEnum connectionSettings) { Console.WriteLine($"  UpdateConnectionSettings: {connectionSettings}"); }
        protected override void PrinterParameterChanged(JObject json) { Console.WriteLine($"  PrinterParameterChanged: {json["key"]} = {json["value"]?.ToString(Newtonsoft.Json.Formatting.None)}"); }
        protected override void UpdateDisplayStatus() { Console.WriteLine("  UpdateDisplayStatus"); }
    }

    public static class Program
    {
        /// <summary>
        /// The changedatetime stamp is part of the change; the tests show that repeating the same
        /// value at the same time raises no notification.
        /// </summary>
        private static JObject Change(string key, JToken value)
        {
            return new JObject() { ["key"] = key, ["value"] = value, ["changedatetime"] = DateTimeOffset.Now };
        }

        public static void Main()
        {
            var store = new MemoryResourceAccessor();
            var printer = new SamplePrinter("AB-12-XYZ1234", store);
            printer.SetPort("USB001");
            // Initialize must come first, because it is what creates the stored row for this
            // machine id that the later changes are written into.
            printer.Parameter.Initialize();
            printer.Parameter.SetParameter(Change("speed", 5));
            printer.Parameter.SetParameter(Change("head", JObject.Parse("{\"temperature\":40,\"nozzles\":[1,2]}")));
            // By the merge the tests expect, head ends up with temperature 40, mode fine and
            // nozzles [1,2,3]: object keys are united and array items are added without
            // duplicates.
            printer.Parameter.SetParameter(Change("head", JObject.Parse("{\"mode\":\"fine\",\"nozzles\":[2,3]}")));
            Console.WriteLine($"Parameters: {printer.Parameter.GetParameterJsonString()}");

            // Same id and same store, so this model's Initialize finds the row written above
            // instead of starting empty.
            var reloaded = new SamplePrinter("AB-12-XYZ1234", store);
            Console.WriteLine("Loading the same machine's parameters into a second model:");
            reloaded.Parameter.Initialize();
            Console.WriteLine($"Loaded back: {reloaded.Parameter.GetParameterJsonString()}");

            printer.ConnectionSettings = PrinterConnectSettingsEnum.REGISTERED;
            Console.WriteLine($"REGISTERED -> ConnectionStatus {printer.ConnectionStatus}");
            // The tests expect IGNORE to force ConnectionStatus to NOCONNECTION.
            printer.ConnectionSettings = PrinterConnectSettingsEnum.IGNORE;
            Console.WriteLine($"IGNORE -> ConnectionStatus {printer.ConnectionStatus}");
            Console.WriteLine($"Port {printer.GetPort()}, IsCorrectMachineID: {printer.IsCorrectMachineID()}");

            try
            {
                // A change with no key is rejected with InvalidDataException, which the tests also
                // expect for an empty key.
                printer.Parameter.SetParameter(new JObject() { ["value"] = 1 });
            }
            catch (InvalidDataException e)
            {
                Console.WriteLine($"Change without a key: {e.GetType().Name}: {e.Message}");
            }
        }
    }
}
