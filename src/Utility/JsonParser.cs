/*
 * Wraps JsonConvert so deserialization errors become null results instead of exceptions. IsJson
 * tests whether text parses into a type, DeserializeObject parses with an optional DateTimeOffset
 * date mode, and FromObject and ToObject convert objects or tokens into a target type,
 * round-tripping through JSON text when no direct cast applies.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrivaVo.Common.Utility
{
    /// <summary>
    /// JSONパーサクラス
    /// </summary>
    public static class JsonParser
    {
        /// <summary>
        /// JSONとして正しいかどうか
        /// </summary>
        /// <typeparam name="T">型</typeparam>
        /// <param name="json">比較文字列</param>
        /// <returns>判定</returns>
        public static bool IsJson<T>(this string json)
        {
            var item = JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings
            {
                Error = (sender, args) =>
                {
                    // Marking each error handled lets deserialization finish instead of throwing;
                    // the result, possibly null, decides the answer.
                    args.ErrorContext.Handled = true;
                },
            });
            // Any null result counts as not JSON, so the text "null" also gives false.
            return item != null;
        }

        /// <summary>
        /// 逆シリアル化を行う
        /// </summary>
        /// <typeparam name="T">型</typeparam>
        /// <param name="json">jsonデータ</param>
        /// <param name="DateTimeHandling">DateTimeで逆シリアル化するか</param>
        /// <returns></returns>
        public static T? DeserializeObject<T>(string json, bool DateTimeHandling = false)
        {
            // With the flag set, date-like strings become DateTimeOffset, keeping their offset,
            // rather than DateTime.
            if (DateTimeHandling == true)
                return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings
                {
                    DateParseHandling = DateParseHandling.DateTimeOffset,
                    Error = (sender, args) =>
                    {
                        args.ErrorContext.Handled = true;
                    },
                });

            return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings
            {
                Error = (sender, args) =>
                {
                    args.ErrorContext.Handled = true;
                },
            });
        }

        /// <summary>
        /// 指定した型に変換
        /// </summary>
        /// <typeparam name="T">型</typeparam>
        /// <param name="value">値</param>
        /// <returns>指定した型に変換した値</returns>
        public static T? FromObject<T>(object value)
        {
            // A value already of the target type is cast and returned, so a JObject argument comes
            // back as the same instance.
            if(value is T)
            {
                return (T)value;
            }

            // Text that parses as T is read directly with DateTimeOffset dates, so a JSON string
            // becomes a new object.
            if(value is string json && json.IsJson<T>())
            {
                return DeserializeObject<T>(json, true);
            }

            // Everything else is serialized and read back. A ChangedParameterModel, for example,
            // becomes a JObject with key, value and changedatetime from its JsonProperty names.
            return DeserializeObject<T>(JsonConvert.SerializeObject(value), true);
        }

        /// <summary>
        /// デシリアライズ
        /// </summary>
        /// <typeparam name="T">型</typeparam>
        /// <param name="value">値</param>
        /// <returns>オブジェクト</returns>
        public static T? ToObject<T>(JToken value)
        {
            // The token is written to text and read back, so the result shares no instances with
            // value.
            return DeserializeObject<T>(JsonConvert.SerializeObject(value), true);
        }
    }
}
