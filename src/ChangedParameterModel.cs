using Newtonsoft.Json;
using System;

namespace BrivaVo.Common
{
    /// <summary>
    /// 変更パラメータモデル
    /// </summary>
    [JsonObject("changedparametermodel")]
    public class ChangedParameterModel
    {

        /// <summary>
        /// Keyの取得、設定
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; } = string.Empty;

        /// <summary>
        /// valueの取得、設定
        /// </summary>
        [JsonProperty("value")]
        public object? Value { get; set; }

        /// <summary>
        /// 変更日時の取得、設定
        /// </summary>
        [JsonProperty("changedatetime")]
        public DateTimeOffset ChangeDatetime { get; set; } = DateTimeOffset.Now;
    }
}
