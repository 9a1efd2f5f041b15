/*
 * Holds the fixed keys, defaults, limits and codes shared by the option parsers and the publish
 * and subscribe classes. ControllerOption and VariableOption look up option values by the key
 * names here and fall back to the defaults when a key is blank. VariableOption also checks numbers
 * against the Min/Max bounds. The enums are matched against integer option values. The OnMessage
 * level, type and description groups are copied into the event models in Model, so each event kind
 * carries a matching triple.
 */
namespace CaoProv.Google.CloudPubSub
{
    /// <summary>
    /// 定数定義
    /// </summary>
    internal class Constant
    {
        internal const string USER_PUT_CONTROL = "*";

        #region ControllerOption用

        /// <summary>
        /// ControllerOption　デフォルト値
        /// </summary>
        internal static class ControllerOptionDefault
        {
            /// <summary>
            /// HTTPプロキシ利用(true)or利用しない(false)デフォルト値
            /// </summary>
            internal const bool UseProxy = true;

            /// <summary>
            /// CAOのイベント通知機能不使用(true)or使用(false)
            /// </summary>
            internal const bool EventDisable = false;
        }

        /// <summary>
        /// ControllerOption　キー値
        /// </summary>
        internal static class ControllerOptionKey
        {
            /// <summary>
            /// 認証方法キー値
            /// </summary>
            internal const string CredentialType = "CredentialType";

            /// <summary>
            /// 認証情報が記載されているファイルパスキー値
            /// </summary>
            internal const string CredentialFile = "CredentialFile";

            /// <summary>
            /// 認証に使用するリフレッシュトークンキー値
            /// </summary>
            internal const string RefreshToken = "RefreshToken";

            /// <summary>
            /// Google Cloud PlatformプロジェクトIDキー値
            /// </summary>
            internal const string ProjectId = "ProjectId";

            /// <summary>
            /// HTTPプロキシ利用(true)or利用しない(false)キー値
            /// </summary>
            internal const string UseProxy = "UseProxy";

            /// <summary>
            /// HTTPプロキシURIキー値
            /// </summary>
            internal const string ProxyUri = "ProxyUri";

            /// <summary>
            /// CAOイベント通知機能キー値
            /// </summary>
            internal const string EventDisable = "@EventDisable";
        }

        #endregion ControllerOption用

        #region VariableOption用

        /// <summary>
        /// VariableOption　デフォルト値
        /// </summary>
        internal static class VariableOptionConst
        {
            /// <summary>
            /// ポーリング間隔（ms）
            /// </summary>
            internal const int DefaultPollingSpan = 60000;

            /// <summary>
            /// 最小値
            /// </summary>
            internal const int MinPollingSpan = 1;

            /// <summary>
            /// 最大値
            /// </summary>
            internal const int MaxPollingSpan = 2147483;

            /// <summary>
            /// 一回の取得で受信するメッセージの最大数（10000件保存できるよう調整済み）
            /// </summary>
            internal const int DefaultMaxMessages = 100;

            /// <summary>
            /// 最小値
            /// </summary>
            internal const int MinMaxMessages = 1;

            /// <summary>
            /// 最大値
            /// </summary>
            internal const int MaxMaxMessages = 1000;

            /// <summary>
            /// メッセージ受信方式の標準値
            /// </summary>
            internal const ReceiveMessageTypeEnum DefaultReceiveMessageType = ReceiveMessageTypeEnum.OnMessage;
        }

        /// <summary>
        /// VariableOption　キー値
        /// </summary>
        internal static class VariableOptionKey
        {
            /// <summary>
            /// 送受信方式（0=送信、1=受信）キー値
            /// </summary>
            internal const string OperationMode = "OperationMode";

            /// <summary>
            /// 送受信するトピックのIDキー値
            /// </summary>
            internal const string TopicId = "TopicId";

            /// <summary>
            /// Subscribeが受信するSubscriptionのIDキー値
            /// </summary>
            internal const string SubscriptionId = "SubscriptionId";

            /// <summary>
            /// 受信ポーリング間隔キー値
            /// </summary>
            internal const string PollingSpan = "PollingSpan";

            /// <summary>
            /// PubSubが受信するメッセージの最大数キー値
            /// </summary>
            internal const string MaxMessages = "MaxMessages";

            /// <summary>
            /// メッセージ受信方式（すべて（All）、OnMessage（OnMessage）、1ずつ取得（Item））（0,1,2）キー値
            /// </summary>
            internal const string ReceiveMessageType = "ReceiveType";
        }

        #endregion VariableOption用

        #region その他

        /// <summary>
        /// The numeric values matter: VariableOption parses the OperationMode text as an int and
        /// accepts only a defined member, so only "0" or "1" pass. The mode then decides whether
        /// TopicId (0) or SubscriptionId (1) is required.
        /// </summary>
        internal enum OperationModeEnum
        {
            Publish = 0,
            Subscribe = 1
        }

        /// <summary>
        /// GetCredentialType in ControllerOption maps only these two integers, and any other number
        /// throws ArgumentException. ServiceCredential uses just the credential file, while
        /// OAuthCredential also requires a non-blank RefreshToken.
        /// </summary>
        internal enum CredentialTypeEnum
        {
            ServiceCredential = 0,
            OAuthCredential = 1
        }

        /// <summary>
        /// Selects what Subscriber.PollingMessageAsync does with each pull. All queues messages for
        /// GetValue and raises events, OnMessage only raises events, and Item only queues them. A
        /// blank ReceiveType key gives OnMessage.
        /// </summary>
        internal enum ReceiveMessageTypeEnum
        {
            All = 0,
            OnMessage = 1,
            Item = 2
        }

        /// <summary>
        /// OnMessageのエラーレベル
        /// </summary>
        internal static class OnMessageErrorLevel
        {
            /// <summary>
            /// Copied into OnMessageModel.ErrorLevel. ErrorOnMessageModel uses Error, the
            /// message-ID and subscribe events use Info, and the queue-overflow event uses Warn.
            /// </summary>
            internal const int Debug = 0x20000;
            internal const int Info = 0x20001;
            internal const int Warn = 0x20002;
            internal const int Error = 0x20003;
            internal const int Fatal = 0x20004;
        }

        /// <summary>
        /// OnMessageの種類
        /// </summary>
        internal static class OnMessageType
        {
            /// <summary>
            /// Stored in MessageTypeNumber. Each value pairs with the same-named
            /// OnMessageDescription text, and each event model class sets exactly one such pair.
            /// </summary>
            internal const int Error = 0;
            internal const int MessageId = 1;
            internal const int SubscribeMessage = 2;
            internal const int ExceedQueueLimit = 3;
        }

        /// <summary>
        /// OnMessageの内容
        /// </summary>
        internal static class OnMessageDescription
        {
            /// <summary>
            /// Description text set alongside the matching OnMessageType number in each event
            /// model.
            /// </summary>
            internal const string Error = "Error";
            internal const string MessageID = "Message ID";
            internal const string SubscribeMessage = "Subscribe Message";
            internal const string ExceedQueueLimit = "Exceed Queue Limit";
        }

        /// <summary>
        /// その他
        /// </summary>
        internal static string VARIABLE_NAME_FILTER = "*";

        #endregion その他
    }
}
