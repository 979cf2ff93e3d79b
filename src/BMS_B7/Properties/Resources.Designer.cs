namespace BMS_B7.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder というクラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BMS_B7.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string BatteryDataProgressMessage {
            get {
                return ResourceManager.GetString("BatteryDataProgressMessage", resourceCulture);
            }
        }
        
        internal static string BmsRecordingCancel {
            get {
                return ResourceManager.GetString("BmsRecordingCancel", resourceCulture);
            }
        }
        
        internal static string BmsRecordingStart {
            get {
                return ResourceManager.GetString("BmsRecordingStart", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap btn_bms {
            get {
                object obj = ResourceManager.GetObject("btn_bms", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap btn_grp {
            get {
                object obj = ResourceManager.GetObject("btn_grp", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap btn_info {
            get {
                object obj = ResourceManager.GetObject("btn_info", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ChStatusBmsCharging {
            get {
                return ResourceManager.GetString("ChStatusBmsCharging", resourceCulture);
            }
        }
        
        internal static string ChStatusBmsDischarging {
            get {
                return ResourceManager.GetString("ChStatusBmsDischarging", resourceCulture);
            }
        }
        
        internal static string ChStatusBmsWaiting {
            get {
                return ResourceManager.GetString("ChStatusBmsWaiting", resourceCulture);
            }
        }
        
        internal static string ChStatusCharging {
            get {
                return ResourceManager.GetString("ChStatusCharging", resourceCulture);
            }
        }
        
        internal static string ChStatusComplete {
            get {
                return ResourceManager.GetString("ChStatusComplete", resourceCulture);
            }
        }
        
        internal static string ChStatusDischarging {
            get {
                return ResourceManager.GetString("ChStatusDischarging", resourceCulture);
            }
        }
        
        internal static string ChStatusWaiting {
            get {
                return ResourceManager.GetString("ChStatusWaiting", resourceCulture);
            }
        }
        
        internal static string ErrAddressInputError {
            get {
                return ResourceManager.GetString("ErrAddressInputError", resourceCulture);
            }
        }
        
        internal static string ErrAutoUpdateOutOfRange {
            get {
                return ResourceManager.GetString("ErrAutoUpdateOutOfRange", resourceCulture);
            }
        }
        
        internal static string ErrAutoUpdateSettingError {
            get {
                return ResourceManager.GetString("ErrAutoUpdateSettingError", resourceCulture);
            }
        }
        
        internal static string ErrBmsRecError {
            get {
                return ResourceManager.GetString("ErrBmsRecError", resourceCulture);
            }
        }
        
        internal static string ErrChannelIDSettingError {
            get {
                return ResourceManager.GetString("ErrChannelIDSettingError", resourceCulture);
            }
        }
        
        internal static string ErrChgrIDSettingError {
            get {
                return ResourceManager.GetString("ErrChgrIDSettingError", resourceCulture);
            }
        }
        
        internal static string ErrConnectError {
            get {
                return ResourceManager.GetString("ErrConnectError", resourceCulture);
            }
        }
        
        internal static string ErrDisLoadOutOfRange {
            get {
                return ResourceManager.GetString("ErrDisLoadOutOfRange", resourceCulture);
            }
        }
        
        internal static string ErrDisLoadSettingError {
            get {
                return ResourceManager.GetString("ErrDisLoadSettingError", resourceCulture);
            }
        }
        
        internal static string ErrDisLoadValueError {
            get {
                return ResourceManager.GetString("ErrDisLoadValueError", resourceCulture);
            }
        }
        
        internal static string ErrDisTermVolOutOfRange {
            get {
                return ResourceManager.GetString("ErrDisTermVolOutOfRange", resourceCulture);
            }
        }
        
        internal static string ErrDisTermVolSettingError {
            get {
                return ResourceManager.GetString("ErrDisTermVolSettingError", resourceCulture);
            }
        }
        
        internal static string ErrDisTermVolValueError {
            get {
                return ResourceManager.GetString("ErrDisTermVolValueError", resourceCulture);
            }
        }
        
        internal static string ErrGraphReadError {
            get {
                return ResourceManager.GetString("ErrGraphReadError", resourceCulture);
            }
        }
        
        internal static string ErrIDExceedError {
            get {
                return ResourceManager.GetString("ErrIDExceedError", resourceCulture);
            }
        }
        
        internal static string ErrNetCommRead {
            get {
                return ResourceManager.GetString("ErrNetCommRead", resourceCulture);
            }
        }
        
        internal static string ErrNetCommWrite {
            get {
                return ResourceManager.GetString("ErrNetCommWrite", resourceCulture);
            }
        }
        
        internal static string ErrReadError {
            get {
                return ResourceManager.GetString("ErrReadError", resourceCulture);
            }
        }
        
        internal static string ErrSettingError {
            get {
                return ResourceManager.GetString("ErrSettingError", resourceCulture);
            }
        }
        
        internal static string ErrStartupError {
            get {
                return ResourceManager.GetString("ErrStartupError", resourceCulture);
            }
        }
        
        internal static string ErrUpdateError {
            get {
                return ResourceManager.GetString("ErrUpdateError", resourceCulture);
            }
        }
        
        internal static string ErrUpdateSettingError {
            get {
                return ResourceManager.GetString("ErrUpdateSettingError", resourceCulture);
            }
        }
        
        internal static string ErrUsbCommRead {
            get {
                return ResourceManager.GetString("ErrUsbCommRead", resourceCulture);
            }
        }
        
        internal static string ErrUsbCommReadResult {
            get {
                return ResourceManager.GetString("ErrUsbCommReadResult", resourceCulture);
            }
        }
        
        internal static string ErrUsbCommRetryOver {
            get {
                return ResourceManager.GetString("ErrUsbCommRetryOver", resourceCulture);
            }
        }
        
        internal static string ErrUsbCommWrite {
            get {
                return ResourceManager.GetString("ErrUsbCommWrite", resourceCulture);
            }
        }
        
        internal static string ErrUsbCommWriteResult {
            get {
                return ResourceManager.GetString("ErrUsbCommWriteResult", resourceCulture);
            }
        }
        
        internal static string ErrUsbConnectionChanged {
            get {
                return ResourceManager.GetString("ErrUsbConnectionChanged", resourceCulture);
            }
        }
        
        internal static string ErrUsbConnectPipe4 {
            get {
                return ResourceManager.GetString("ErrUsbConnectPipe4", resourceCulture);
            }
        }
        
        internal static string ErrUsbConnectPipe5 {
            get {
                return ResourceManager.GetString("ErrUsbConnectPipe5", resourceCulture);
            }
        }
        
        internal static string ErrUserIDExceedError {
            get {
                return ResourceManager.GetString("ErrUserIDExceedError", resourceCulture);
            }
        }
        
        internal static string ErrUserIDSettingError {
            get {
                return ResourceManager.GetString("ErrUserIDSettingError", resourceCulture);
            }
        }
        
        internal static string GraphProgressMessage {
            get {
                return ResourceManager.GetString("GraphProgressMessage", resourceCulture);
            }
        }
        
        internal static string GraphProgressTitle {
            get {
                return ResourceManager.GetString("GraphProgressTitle", resourceCulture);
            }
        }
        
        internal static string InfoMsgCellBalance1 {
            get {
                return ResourceManager.GetString("InfoMsgCellBalance1", resourceCulture);
            }
        }
        
        internal static string InfoMsgCellBalance2 {
            get {
                return ResourceManager.GetString("InfoMsgCellBalance2", resourceCulture);
            }
        }
        
        internal static string InfoMsgCellBalance3 {
            get {
                return ResourceManager.GetString("InfoMsgCellBalance3", resourceCulture);
            }
        }
        
        internal static string lblBattery {
            get {
                return ResourceManager.GetString("lblBattery", resourceCulture);
            }
        }
        
        internal static string lblRcap {
            get {
                return ResourceManager.GetString("lblRcap", resourceCulture);
            }
        }
        
        internal static string lblRtime {
            get {
                return ResourceManager.GetString("lblRtime", resourceCulture);
            }
        }
        
        internal static string StatusAuto {
            get {
                return ResourceManager.GetString("StatusAuto", resourceCulture);
            }
        }
        
        internal static string StatusInitialize {
            get {
                return ResourceManager.GetString("StatusInitialize", resourceCulture);
            }
        }
        
        internal static string StatusManual {
            get {
                return ResourceManager.GetString("StatusManual", resourceCulture);
            }
        }
        
        internal static string StatusUpdating {
            get {
                return ResourceManager.GetString("StatusUpdating", resourceCulture);
            }
        }
        
        internal static string StatusVersionCheck {
            get {
                return ResourceManager.GetString("StatusVersionCheck", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap stGreen {
            get {
                object obj = ResourceManager.GetObject("stGreen", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap stNull {
            get {
                object obj = ResourceManager.GetObject("stNull", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
