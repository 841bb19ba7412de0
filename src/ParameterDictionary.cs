/*
 * Wraps a Dictionary in an IDictionary that reports parameter changes. Adding a new key, or
 * changing a key through the three-argument Add, builds a ChangedParameterModel and converts it to
 * a JObject. That JObject goes to every registered notification function, and then PropertyChanged
 * is raised with the key as the property name. The indexer setter, the two-argument Add on an
 * existing key, Remove and Clear change the contents without notifying anyone. Reads and
 * enumeration go straight to the wrapped dictionary.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BrivaVo.Common.Utility;

namespace BrivaVo.Common
{
    /// <summary>
    /// プリンタパラメータ（Dictionary）を格納するクラス
    /// </summary>
    /// <typeparam name="Tkey">キー型</typeparam>
    /// <typeparam name="TValue">値型</typeparam>
    public class ParameterDictionary<Tkey, TValue> : NotificationObject, IDictionary<Tkey,TValue>
    {
        
        private readonly Dictionary<Tkey, TValue> _dict;
        /// <summary>
        /// Starts as a no-op delegate, so functions added later are appended after it and the
        /// Invoke in NotifyParameterChange has a target.
        /// </summary>
        private Action<JObject>? NotifyAction = _ => { };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ParameterDictionary()
        {
            this._dict = new Dictionary<Tkey, TValue>();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dict">事前値セット済のディクショナリ</param>
        /// <exception cref="ArgumentNullException">不正な値</exception>
        public ParameterDictionary(Dictionary<Tkey, TValue> dict)
        {
            // The given dictionary is kept by reference, so later edits made through either object
            // are visible to both, and its comparer governs key lookup here.
            this._dict = dict ?? throw new ArgumentNullException("dict");
        }

        /// <summary>
        /// 通知メソッドを追加する
        /// </summary>
        /// <param name="notify">通知メソッド</param>
        public void AddNotificationFunction(Action<JObject>? notify)
        {
            // Combined delegates run in the order they were added; combining null leaves the list
            // unchanged.
            NotifyAction += notify;
        }

        /// <summary>
        /// インデクサ
        /// </summary>
        /// <param name="key">キー</param>
        /// <returns>値</returns>
        public TValue? this[Tkey key]
        { 
            // A missing key throws KeyNotFoundException, as with Dictionary, which is why
            // PrinterParameter.GetParameter checks ContainsKey first.
            get { return this._dict[key]; }
            set 
            {
                if (_dict.ContainsKey(key))
                {
                    // An equal value returns early. A stored null never counts as equal, because
                    // ?. yields null and null == true is false.
                    if (_dict[key]?.Equals(value) == true)
                        return;

                    // Updated in place with no notification.
                    _dict[key] = value;
                    return;
                }

                // A new key added through the indexer raises no notification either.
                _dict.Add(key, value);
            }
        }

        /// <summary>
        /// パラメータ変更通知
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="value">値</param>
        /// <param name="datetime">Datetime</param>
        /// <exception cref="System.IO.InvalidDataException">無効なデータ</exception>
        private void NotifyParameterChange(Tkey key, TValue? value, DateTimeOffset datetime)
        {
            // The key's ToString text becomes both the payload key and the property name; a null
            // result is rejected.
            var keyName = key.ToString() ?? throw new System.IO.InvalidDataException();
            var param = new ChangedParameterModel();
            param.Key = keyName;
            param.Value = value;
            param.ChangeDatetime = datetime;

            // FromObject takes its serialize-and-parse path here, giving a JObject with key, value
            // and changedatetime fields. If the conversion yields null, an empty JObject is sent
            // instead.
            NotifyAction?.Invoke(JsonParser.FromObject<JObject>(param) ?? new JObject());
            // Raised after the notification functions, so PrinterModel.PrinterParameterChanged
            // runs before any PropertyChanged listener.
            RaisePropertyChanged(keyName);
        }

        /// <summary>
        /// キーの取得、設定
        /// </summary>
        public ICollection<Tkey> Keys
        {
            get
            {
                return this._dict.Keys;
            }
        }

        /// <summary>
        /// 値の取得、設定
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                return this._dict.Values;
            }
        }

        /// <summary>
        /// カウントの取得、設定
        /// </summary>
        public int Count
        {
            get
            {
                return this._dict.Count;
            }
        }

        /// <summary>
        /// 読み取り専用フラグの取得、設定
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // The wrapper is always writable.
                return false;
            }
        }

        /// <summary>
        /// 追加メソッド
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="value">値</param>
        public void Add(Tkey key, TValue value)
        {
            // For an existing key this delegates to the indexer, which updates without notifying.
            // Only a brand-new key notifies from this overload, stamped with the current time.
            if (_dict.ContainsKey(key))
            {
                this[key] = value;
                return;
            }

            _dict.Add(key, value);
            this.NotifyParameterChange(key, value, DateTimeOffset.Now);
        }

        /// <summary>
        /// 追加メソッド
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="value">値</param>
        /// <param name="datetime">Datetime</param>
        public void Add(Tkey key, TValue? value, DateTimeOffset datetime)
        {
            if (_dict.ContainsKey(key))
            {
                // Equals is type-sensitive. If "speed" holds 5 and Add("speed", 5, t) is called,
                // nothing happens. A stored long 5 and a new int 5 differ, so that call would
                // store and notify.
                if (_dict[key]?.Equals(value) == true)
                    return;

                // The indexer re-checks equality, finds a difference and stores the value.
                this[key] = value;
                // The supplied datetime, not the current time, goes into the payload.
                this.NotifyParameterChange(key, value, datetime);
                return;
            }

            _dict.Add(key, value);
            // New keys always notify from this overload.
            this.NotifyParameterChange(key, value, datetime);
        }

        /// <summary>
        /// 追加メソッド
        /// </summary>
        /// <param name="item">キーと値</param>
        public void Add(KeyValuePair<Tkey, TValue> item)
        {
            // Follows the two-argument rules: an existing key is updated silently.
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// クリアメソッド
        /// </summary>
        public void Clear()
        {
            // Clears without notifying anyone.
            this._dict.Clear();
        }

        /// <summary>
        /// 含まれる判定
        /// </summary>
        /// <param name="item">キーと値</param>
        /// <returns>判定結果</returns>
        public bool Contains(KeyValuePair<Tkey, TValue> item)
        {
            // Resolves to LINQ Contains, which defers to the dictionary's ICollection
            // implementation: the key must exist and its value must equal item.Value.
            return this._dict.Contains(item);
        }

        /// <summary>
        /// キーが含まれるか判定
        /// </summary>
        /// <param name="key">キー</param>
        /// <returns>判定結果</returns>
        public bool ContainsKey(Tkey key)
        {
            return this._dict.ContainsKey(key);
        }

        /// <summary>
        /// コピーメソッド
        /// </summary>
        /// <param name="array">配列</param>
        /// <param name="arrayIndex">配列番号</param>
        public void CopyTo(KeyValuePair<Tkey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<Tkey, TValue>>)this._dict).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// キーと値の列挙を返す
        /// </summary>
        /// <returns>ディクショナリのエニュメレータ</returns>
        public IEnumerator<KeyValuePair<Tkey, TValue>> GetEnumerator()
        {
            return this._dict.GetEnumerator();
        }

        /// <summary>
        /// キー削除メソッド
        /// </summary>
        /// <param name="key">キー</param>
        /// <returns>判定結果</returns>
        public bool Remove(Tkey key)
        {
            // Removes without notifying anyone.
            return this._dict.Remove(key);
        }

        /// <summary>
        /// 削除メソッド
        /// </summary>
        /// <param name="item">キーと値</param>
        /// <returns>判定結果</returns>
        public bool Remove(KeyValuePair<Tkey, TValue> item)
        {
            return _dict.Remove(item.Key);
        }

        /// <summary>
        /// キーに対応するかTryGetValueメソッドを実装します
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="value">値</param>
        /// <returns>判定結果</returns>
        public bool TryGetValue(Tkey key, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out TValue value)
        {
            return this._dict.TryGetValue(key, out value);
        }

        /// <summary>
        /// Non-generic enumeration yields the same KeyValuePair items as the generic one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._dict.GetEnumerator();
        }
    }
}
