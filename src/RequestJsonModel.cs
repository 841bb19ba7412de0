using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrivaVo.Common
{
    /// <summary>
    /// リクエスト用JSONModelクラス
    /// </summary>
    [JsonObject("requestjsonmodel")]
    public class RequestJsonModel
    {
        /// <summary>
        /// リクエストキー
        /// </summary>
        public enum REQUEST_KEYS
        {
            /// <summary>
            /// 不正
            /// </summary>
            INVALID,

            /// <summary>
            /// システム
            /// </summary>
            SYSTEM,

            /// <summary>
            /// コマンド
            /// </summary>
            COMMAND,

            /// <summary>
            /// Device2Cloud
            /// </summary>
            D2C,

            /// <summary>
            /// 通知
            /// </summary>
            NOTIFICATION,
        }

        /// <summary>
        /// keyの取得、設定
        /// </summary>
        [JsonProperty("key")]
        public REQUEST_KEYS Key { get; set; }

        /// <summary>
        /// Jsonの取得、設定
        /// </summary>
        [JsonProperty("value")]
        public JObject Value { get; set; } = new JObject();
    }
}
