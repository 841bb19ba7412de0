/*
 * Forms the abstract base for a printer model: machine ID, nickname, port, connection settings,
 * connection status and display status, each raising a change event when it changes. The
 * constructor builds a PrinterParameter over the supplied ILocalResourceAccessor. Its change
 * payloads go to the derived PrinterParameterChanged, and its change events trigger the derived
 * UpdateDisplayStatus. A change of ConnectionSettings across the communicatable boundary also
 * moves ConnectionStatus, then reaches the derived UpdateConnectionSettings. Derived classes
 * supply port handling, socket commands and these hooks; the base Request and IsValidModel refuse
 * everything.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using BrivaVo.Common.Interface;
using BrivaVo.Common.Utility;

namespace BrivaVo.Common
{
    /// <summary>
    /// プリンタ共通モデルクラス
    /// </summary>
    public abstract class PrinterModel:NotificationObject
    {
        #region フィールド
        /// <summary>
        /// 接続設定
        /// </summary>
        private PrinterConnectSettingsEnum _connectionSettings;

        /// <summary>
        /// 接続状態
        /// </summary>
        private PrinterConnectStatusEnum _connectionStatus;

        /// <summary>
        /// Holds PRINTING, the enum's first member, until the constructor assigns UNKNOWN.
        /// </summary>
        private PrinterDisplayStatusEnum _displayStatus;
        #endregion

        private string _nickname;

        #region プロパティ
        /// <summary>
        /// プリンタ機種の取得、設定
        /// </summary>
        public string PrinterType { get; protected set; } = "RDGPRINT";

        /// <summary>
        /// MachineIDの取得
        /// </summary>
        public string MachineID { get; }

        /// <summary>
        /// ニックネームの取得、設定
        /// </summary>
        public string Nickname 
        {
            get
            {
                return _nickname;
            }

            set
            {
                // Ordinal string comparison: assigning the same text again raises nothing.
                if (value != _nickname)
                {
                    _nickname = value;
                    RaisePropertyChanged(nameof(Nickname));
                }
            }
        }

        private object _port = string.Empty;

        /// <summary>
        /// 型指定なしのポートの取得、設定
        /// </summary>
        protected object Port
        {
            get
            {
                return _port;
            }

            set
            {
                if (value != _port)
                {
                    _port = value;
                    RaisePropertyChanged(nameof(Port));
                }
            }
        }

        /// <summary>
        /// プリンタのパラメータの取得
        /// </summary>
        public PrinterParameter Parameter { get; }

        /// <summary>
        /// プリンタの接続設定の取得、設定
        /// </summary>
        public PrinterConnectSettingsEnum ConnectionSettings
        {
            get
            {
                return _connectionSettings;
            }

            set
            {
                // Equal settings return early, so the status rules, the derived hook and the event
                // run only on a real change. For example, REGISTERED to IGNORE sets NOCONNECTION,
                // and UNREGISTERED to VIEWONLY sets DISCONNECTED. REGISTERED to LOADING leaves the
                // status alone, since both are communicatable.
                if (_connectionSettings != value)
                {
                    // かつては接続できたプリンタだったら
                    if (IsCommunicatableSetting(_connectionSettings) && !IsCommunicatableSetting(value))
                    {
                        // 接続不可にする
                        ConnectionStatus = PrinterConnectStatusEnum.NOCONNECTION;
                    }
                    // かつては接続できなかったプリンタだが、接続するようになったプリンタだったら
                    else if(!IsCommunicatableSetting(_connectionSettings) && IsCommunicatableSetting(value))
                    {
                        // 切断状態にする
                        ConnectionStatus = PrinterConnectStatusEnum.DISCONNECTED;
                    }

                    // Written after the status change, so ConnectionStatus listeners still read
                    // the old setting, while the derived hook below sees the new one.
                    _connectionSettings = value;

                    // Runs before the ConnectionSettings event, so listeners observe any state the
                    // derived class updates here.
                    UpdateConnectionSettings(_connectionSettings);

                    // 更新通知
                    RaisePropertyChanged("ConnectionSettings");
                }
            }
        }

        /// <summary>
        /// プリンタの接続状態の取得、設定
        /// </summary>
        public PrinterConnectStatusEnum ConnectionStatus
        {
            get
            {
                return _connectionStatus;
            }

            set
            {
                // Same-value assignments are ignored, so listeners see each status at most once
                // per actual change.
                if(_connectionStatus != value)
                {
                    _connectionStatus = value;

                    // 更新通知
                    RaisePropertyChanged(nameof(ConnectionStatus));
                }
            }
        }
        #endregion

        #region メソッド

        /// <summary>
        /// 取得したポート情報をModelに格納します。
        /// </summary>
        /// <param name="port">Port情報</param>
        /// <returns>設定成功:true, 設定失敗:false</returns>
        public abstract bool SetPort(object port);

        /// <summary>
        /// ModelよりPort情報を取得します。
        /// </summary>
        /// <returns>Port情報</returns>
        public abstract object GetPort();

        /// <summary>
        /// 接続設定の変更に応じてプリンタの状態を更新します。
        /// </summary>
        /// <param name="connectionSettings">接続設定</param>
        protected abstract void UpdateConnectionSettings(PrinterConnectSettingsEnum connectionSettings);

        /// <summary>
        /// プリンタと直接データのやり取りをするコマンドの処理
        /// </summary>
        /// <param name="command">コマンド</param>
        public abstract void ProcessSocketCommand(SocketCommand command);

        /// <summary>
        /// プリンタのパラメータ更新に対して追加で処理を行う場合にオーバーライドします
        /// </summary>
        /// <param name="json">パラメータ情報</param>
        protected abstract void PrinterParameterChanged(JObject json);

        /// <summary>
        /// 機種・ポート情報のみで接続可能な状前かどうか判定
        /// </summary>
        /// <param name="setting">接続設定</param>
        /// <returns>可能:true, 不可能:false</returns>
        public virtual bool IsCommunicatableSetting(PrinterConnectSettingsEnum setting)
        {
            // REGISTERED, VIEWONLY and LOADING count as communicatable; UNKNOWN, IGNORE,
            // UNREGISTERED and UNSUPPORTED do not. An override changes what the ConnectionSettings
            // setter treats as a boundary crossing.
            if (setting == PrinterConnectSettingsEnum.REGISTERED)
                return true;
            if (setting == PrinterConnectSettingsEnum.VIEWONLY)
                return true;
            if (setting == PrinterConnectSettingsEnum.LOADING)
                return true;

            return false;
        }

        /// <summary>
        /// 正しいMachineIDか判定
        /// </summary>
        /// <returns>正しければtrue </returns>
        public virtual bool IsCorrectMachineID()
        {
            // The pattern is anchored at both ends, so AB-12-XYZ1234 matches and AB-12-XYZ1234X
            // does not. A null MachineID makes Regex.Match throw ArgumentNullException.
            if (System.Text.RegularExpressions.Regex.Match(MachineID, _machineidpattern).Success)
                return true;

            // The model part holds exactly one internal separator. For example, A-B-C-XYZ1234
            // fails because A-B-C cannot be split into two alphanumeric runs and one separator
            // before the serial.
            return false;
        }

        /// <summary>
        /// リクエストを処理します
        /// </summary>
        /// <param name="json">リクエストJSON</param>
        /// <param name="callback">コールバック</param>
        /// <returns></returns>
        public virtual bool Request(JObject json, Action<bool,JObject> callback)
        {
            // The callback is queued on the thread pool, so it may run before or after this method
            // returns false. In this base version it always receives false with reason -1.
            Task.Run(() =>
            {
                Task.Delay(1);
                callback?.Invoke(false, new JObject() { ["reason"] = -1 });
                return;
            });
            return false;
        }

        /// <summary>
        /// 有効な機種・バージョンか判定します
        /// </summary>
        public virtual bool IsValidModel(string modelName, string version)
        {
            // The base model accepts no model name or version; derived classes must override to
            // accept any.
            return false;
        }

        /// <summary>
        /// プリンタの表示状態の取得、設定
        /// </summary>
        public PrinterDisplayStatusEnum DisplayStatus
        {
            get
            {
                return _displayStatus;
            }

            set
            {
                // Only a real change updates the field and notifies.
                if (_displayStatus != value)
                {
                    _displayStatus = value;

                    //bind変数に通知
                    RaisePropertyChanged("DisplayStatus");
                }
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="machineID">MachineID</param>
        /// <param name="sendToCloud">クラウドへの送信関数</param>
        /// <param name="accessor">リソースアクセス関数</param>
        /// <param name="sendToPrivateResource">PrivateResourceへの送信関数</param>
        /// <param name="requestToPrivateResource">PrivateResourceへのリクエスト関数</param>
        public PrinterModel(string machineID, Func<SocketCommand, bool> sendToCloud, ILocalResourceAccessor accessor, Func<JObject, Task<bool>> sendToPrivateResource, Func<JObject, Task<JObject?>> requestToPrivateResource)
        {
            // MachineID is fixed here for the object's lifetime, since the property has no setter.
            MachineID = machineID;
            // The store reads MachineID through the lambda at each load or save. Nothing is loaded
            // here: stored values appear, and later changes are saved, only after
            // Parameter.Initialize has been called.
            Parameter = new PrinterParameter(() => MachineID, accessor);
            // The store passes a JObject with key, value and changedatetime for each notified
            // change; this runs before the PropertyChanged handler attached below.
            Parameter.AddNotificationFunction(PrinterParameterChanged);
            // _connectionSettings already holds UNKNOWN, its default, so this is no change: no
            // status rule, no UpdateConnectionSettings call and no event.
            ConnectionSettings = PrinterConnectSettingsEnum.UNKNOWN;
            // Likewise already NOCONNECTION by default, so no event is raised.
            ConnectionStatus = PrinterConnectStatusEnum.NOCONNECTION;
            // DisplayStatus starts at PRINTING, so unlike the two lines above this does change the
            // field and raises DisplayStatus.
            DisplayStatus = PrinterDisplayStatusEnum.UNKNOWN;
            // From here on, every change the parameter store reports calls UpdateDisplayStatus.
            Parameter.PropertyChanged += Parameter_PropertyChanged;
            // The lists and image start empty rather than null; derived classes replace them
            // through the protected setters.
            SubmoduleList = new List<string>();
            DefaultModuleList = new List<string>();
            DownloadDllList = new List<string>();
            MachineImage = Array.Empty<byte>();
        }

        /// <summary>
        /// パラメーターの情報が変更されたら再度ステータスを見る
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Parameter_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Which parameter changed is ignored; any change re-evaluates the whole display state.
            UpdateDisplayStatus();
        }

        /// <summary>
        /// Display（IoTCoreApp）に渡す必要のあるステータスを更新する
        /// </summary>
        protected abstract void UpdateDisplayStatus();
        #endregion

        /// <summary>
        /// サブモジュールリスト
        /// </summary>
        public List<string> SubmoduleList { get; protected set; }
        /// <summary>
        /// 再起動モジュールリスト
        /// </summary>
        public List<string> DefaultModuleList { get; protected set; }
        /// <summary>
        /// DLLリスト
        /// </summary>
        public List<string> DownloadDllList { get; protected set; }
        /// <summary>
        /// マシン画像
        /// </summary>
        public byte[] MachineImage { get; protected set; }

        /// <summary>
        /// MachineIDパターン
        /// </summary>
        private static readonly string _machineidpattern = "(?<model>^[a-zA-Z0-9]+[-_]{1}[a-zA-Z0-9]+)[-_]{1}(?<serial>[a-zA-Z0-9]{3}[0-9]{4})$";

    }
}
