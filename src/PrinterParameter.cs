/*
 * Keeps one printer's parameters in a ParameterDictionary and mirrors them into the
 * PRINTER_PARAMETER table through an ILocalResourceAccessor, keyed by machine ID with all
 * parameters in the Parameter text column. Initialize must run first: it prepares the table, then
 * loads the row or inserts an empty one, and only then sets bInitialized so later changes get
 * saved. SetParameter is the write path: it decodes a change payload, merges JSON object values
 * into a stored object, and adds the result with its change time. Each notified change goes to the
 * notification functions, this object's PropertyChanged, then a single-key save. Accessor calls
 * block on Result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using BrivaVo.Common.Interface;
using BrivaVo.Common.Utility;

namespace BrivaVo.Common
{
    /// <summary>
    /// プリンタパラメータクラス
    /// </summary>
    public class PrinterParameter: NotificationObject
    {
        private const string PRINTER_PARAMETER_TABLE = "PRINTER_PARAMETER";
        private const string MACHINEID_COLUMN = "Machineid";
        private const string PARAMETER_COLUMN = "Parameter";

        /// <summary>
        /// パラメータディクショナリの取得、設定
        /// </summary>
        private ParameterDictionary<String, Object?> Parameters { get; set; } = new ParameterDictionary<string, object?>();

        /// <summary>
        /// 機械ID
        /// </summary>
        private readonly Func<string> MachineID;

        // Resource Adapter Calling
        private readonly Func<string, ResourceList, ResourceList, Task<bool>> InitializeResource;
        private readonly Func<string, Task<bool>> FinalizeResource;
        private readonly Func<string, ResourceList, JsonResourceList, Task<bool>> UpdateData;
        private readonly Func< string, ResourceList, Task<List<ResourceList>>> ReadData;
        private readonly Func<string, ResourceList, Task<bool>> CreateData;

        /// <summary>
        /// Stays false until Initialize finishes, so values loaded from the table are not written
        /// back to it.
        /// </summary>
        private bool bInitialized = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="machineid">機械ID</param>
        /// <param name="accessor">リソースアクセス関数</param>
        public PrinterParameter(Func<string> machineid, ILocalResourceAccessor accessor)
        {
            MachineID = machineid;
            InitializeResource = accessor.Initialize;
            FinalizeResource = accessor.Finalize;
            // The delegate type selects the JsonResourceList overload of UpdateData, which
            // SaveParameter uses to address one key.
            UpdateData = accessor.UpdateData;
            ReadData = accessor.ReadData;
            CreateData = accessor.CreateData;
            // Replaces the instance from the property initializer; the handlers below attach to
            // this one only.
            Parameters = new ParameterDictionary<string, object?>(new Dictionary<string, object?>());
            // Attached first, so listeners of this object hear a change before
            // UpdateLocalResourceParameter saves it.
            Parameters.PropertyChanged += RaiseParameterPropertyChanged;
            Parameters.PropertyChanged += UpdateLocalResourceParameter;
        }

        /// <summary>
        /// パラメータ取得
        /// </summary>
        /// <param name="key">キー</param>
        /// <returns>オブジェクト</returns>
        public object? GetParameter(string key)
        {
            // The dictionary indexer throws for a missing key, so absence is checked first; a
            // stored null and a missing key both return null.
            if (!Parameters.ContainsKey(key))
            {
                return null;
            }
            return Parameters[key];
        }

        /// <summary>
        /// パラメータ設定
        /// </summary>
        /// <param name="obj">オブジェクト</param>
        /// <exception cref="System.IO.InvalidDataException">無効なデータ</exception>
        public void SetParameter(JObject obj)
        {
            // The JObject is round-tripped into ChangedParameterModel, and a missing
            // changedatetime keeps the model's default of the current time. A failed conversion or
            // absent key leaves Key empty, which is rejected next.
            var changedparams = JsonParser.ToObject<ChangedParameterModel>(obj) ?? new ChangedParameterModel();
            if (string.IsNullOrEmpty(changedparams.Key))
                throw new InvalidDataException();

            // Merging applies only when the new value's text is a JSON object and the key already
            // exists; otherwise the new value replaces the stored one.
            if ((changedparams.Value?.ToString() ?? string.Empty).IsJson<JObject>()
                && Parameters.ContainsKey(changedparams.Key))
            {
                // A stored null becomes "{}", so a JSON object written over null is merged into an
                // empty object.
                string Value = Parameters[changedparams.Key]?.ToString() ?? "{}";
                if (Value.IsJson<JObject>())
                {
                    JObject parameterJSONValue = JsonParser.FromObject<JObject>(Value) ?? new JObject();
                    JObject targetJSONValue = JsonParser.FromObject<JObject>(changedparams.Value?.ToString() ?? string.Empty) ?? new JObject();
                    // Incoming properties overwrite or extend the stored ones, and arrays are
                    // unioned without duplicates. For example, stored {"a":1,"b":[1,2]} merged
                    // with {"b":[2,3],"c":true} gives {"a":1,"b":[1,2,3],"c":true}.
                    parameterJSONValue.Merge(targetJSONValue, new JsonMergeSettings() { MergeArrayHandling = MergeArrayHandling.Union });
                    Parameters.Add(changedparams.Key, parameterJSONValue,changedparams.ChangeDatetime);
                    return;
                }
            }
            // New keys, non-object values and stored values whose text is not a JSON object all
            // take this path and overwrite.
            Parameters.Add(changedparams.Key, changedparams.Value,changedparams.ChangeDatetime);
        }

        /// <summary>
        /// パラメータの取得
        /// </summary>
        /// <returns>パラメータ</returns>
        public string GetParameterJsonString()
        {
            // Serialized as a JSON object of key to value, because the dictionary implements
            // IDictionary.
            return JsonConvert.SerializeObject(Parameters);
        }

        /// <summary>
        /// Raises PropertyChanged event for any NotificationObject.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">property changed event arguments.</param>
        private void RaiseParameterPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The parameter key becomes the property name, so PrinterModel's handler fires once
            // per notified change; a null name throws.
            this.RaisePropertyChanged(e.PropertyName ?? throw new NullReferenceException());
        }

        /// <summary>
        /// パラメータ更新時にリソースを更新する
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント</param>
        private void UpdateLocalResourceParameter(object? sender, PropertyChangedEventArgs e)
        {
            // Before Initialize completes, changes stay in memory only.
            if (bInitialized)
            {
                var Key = e.PropertyName ?? throw new NullReferenceException();
                // The value is read back from the dictionary, so a merged object, not the incoming
                // fragment, is what gets written.
                SaveParameter(Key, Parameters[Key]);
            }
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
            // Describes the table for the accessor: Machineid as the primary part and Parameter as
            // the data column, both TEXT.
            var primaryResourceList = new ResourceList();
            primaryResourceList.Data.Add(new ResourceList.Resource()
            {
                Title = MACHINEID_COLUMN,
                DataType = "TEXT",
                Data = string.Empty
            });

            var columnResourceList = new ResourceList();
            columnResourceList.Data.Add(new ResourceList.Resource()
            {
                Title = PARAMETER_COLUMN,
                DataType = "TEXT",
                Data = "{}"
            });

            // Blocks until the accessor finishes. A false result skips loading, but the flag below
            // is still set, so later changes are still saved.
            if (InitializeResource.Invoke(PRINTER_PARAMETER_TABLE, primaryResourceList, columnResourceList).Result)
            {
                LoadParameter();
            }
            // Set only after LoadParameter, so the Add calls made while loading notify listeners
            // but trigger no saves.
            bInitialized = true;
        }

        /// <summary>
        /// 通知メソッドを追加する
        /// </summary>
        /// <param name="notify">通知メソッド</param>
        public void AddNotificationFunction(Action<JObject> notify)
        {
            Parameters.AddNotificationFunction(notify);
        }

        /// <summary>
        /// パラメータをリソースから読み込む
        /// </summary>
        private void LoadParameter()
        {
            // Selects the rows whose Machineid equals the current MachineID().
            var resourceList = new ResourceList();
            resourceList.Data.Add(new ResourceList.Resource()
            {
                Title = MACHINEID_COLUMN,
                DataType = "TEXT",
                Data = MachineID()
            });

            var prmlist = ReadData.Invoke(PRINTER_PARAMETER_TABLE, resourceList).Result;
            // With no row yet, one is inserted holding "{}" and loading ends with the dictionary
            // unchanged.
            if(prmlist.Count == 0)
            {
                var newRowResourceList = new ResourceList();
                newRowResourceList.Data.Add(new ResourceList.Resource()
                {
                    Title = MACHINEID_COLUMN,
                    DataType = "TEXT",
                    Data = MachineID()
                });
                newRowResourceList.Data.Add(new ResourceList.Resource()
                {
                    Title = PARAMETER_COLUMN,
                    DataType = "TEXT",
                    Data = "{}"
                });
                // Blocks until the insert completes; its result is not checked.
                CreateData.Invoke(PRINTER_PARAMETER_TABLE, newRowResourceList).Wait();
                return;
            }

            foreach (var resource in prmlist)
            {
                foreach(var data in resource.Data)
                {
                    // Only a Parameter cell whose data is a non-empty string is parsed; every
                    // other cell is skipped.
                    if (data.Title != PARAMETER_COLUMN)
                        continue;
                    if (data.Data is not string Value)
                        continue;
                    if (String.IsNullOrEmpty(Value))
                        continue;
                    // A failure while parsing one cell is swallowed; keys added before the failure
                    // stay in the dictionary.
                    try
                    {
                        // Each top-level property becomes one parameter. In {"mode":{"a":1}}, mode
                        // is stored as a new JObject; a string holding object text is parsed the
                        // same way, and other values are stored as their JToken.
                        foreach (var prm in JsonParser.FromObject<JObject>(Value) ?? new() )
                        {
                            // A key repeated across rows hits the two-argument Add's existing-key
                            // path and is overwritten through the indexer without notification.
                            if (prm.Value?.ToString()?.IsJson<JObject>() == true)
                                Parameters.Add(prm.Key, JsonParser.FromObject<JObject>(prm.Value.ToString()) ?? new JObject());
                            else
                                Parameters.Add(prm.Key, prm.Value);
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// パラメータを保存する
        /// </summary>
        /// <param name="paramKey">パラメータキー</param>
        /// <param name="data">データ</param>
        /// <returns>成否</returns>
        private bool SaveParameter(string paramKey, object? data)
        {
            // Row selector: the row whose Machineid matches this machine.
            var resourceList = new ResourceList();
            resourceList.Data.Add(new ResourceList.Resource()
            {
                Title = MACHINEID_COLUMN,
                DataType = "TEXT",
                Data = MachineID()
            });

            // Carries paramKey as SubTitle under the Parameter title, with the current value as
            // Data.
            var jsonResourceList = new JsonResourceList();
            jsonResourceList.Data.Add(new JsonResourceList.JsonResource()
            {
                Title = PARAMETER_COLUMN,
                SubTitle = paramKey,
                Data = data
            });

            // Blocks for the accessor's result; UpdateLocalResourceParameter discards it.
            return UpdateData.Invoke(PRINTER_PARAMETER_TABLE, resourceList, jsonResourceList).Result;
        }
    }
}
