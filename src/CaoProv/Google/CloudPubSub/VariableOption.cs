/*
 * Parses the per-variable option string into the settings that decide whether a variable publishes
 * or subscribes and how a subscriber polls. SetVariableOption reads OperationMode first, because
 * the later getters consult PubSubType to decide which ID is required. Blank optional values fall
 * back to the defaults in Constant. A failing check throws ArgumentException, leaving the
 * properties read before it already set.
 */
using ORiN2.CAO.Provider.Utility;
using System;

namespace CaoProv.Google.CloudPubSub
{
    /// <summary>
    /// VariableOption文字列クラス
    /// </summary>
    internal class VariableOption
    {
        /// <summary>
        /// PubSub処理モードプロパティ
        /// </summary>
        internal Constant.OperationModeEnum PubSubType { get; private set; }

        /// <summary>
        /// TopicIdプロパティ
        /// </summary>
        internal string TopicId { get; private set; }

        /// <summary>
        /// サブスクリプションIdプロパティ
        /// </summary>
        internal string SubscriptionId { get; private set; }

        /// <summary>
        /// メッセージ受信ポーリング間隔プロパティ
        /// </summary>
        internal int PollingSpan { get; private set; }

        /// <summary>
        /// 一回のPullで受信するメッセージの数のプロパティ
        /// </summary>
        internal int MaxMessages { get; private set; }
        /// <summary>
        /// 一回のPullで受信するメッセージの受信方式のプロパティ
        /// </summary>
        internal Constant.ReceiveMessageTypeEnum ReceiveMessageType { get; private set; }

        /// <summary>
        /// VariableOptionをセットする
        /// </summary>
        /// <param name="bstrOption"></param>
        internal void SetVariableOption(string bstrOption)
        {
            var parser = new OptionStringParser(bstrOption);

            //送受信方式を取得する
            this.PubSubType = GetOperationMode(parser[Constant.VariableOptionKey.OperationMode]);

            //TopicIdを取得する
            this.TopicId = GetTopicId(parser[Constant.VariableOptionKey.TopicId]);

            //SubscriptionIdを取得する
            this.SubscriptionId = GetSubscriptionId(parser[Constant.VariableOptionKey.SubscriptionId]);

            //受信ポーリング間隔を取得する
            this.PollingSpan = GetPollingSpan(parser[Constant.VariableOptionKey.PollingSpan]);

            //PullメソッドのmaxMessagesの値を取得する
            this.MaxMessages = GetMaxMessages(parser[Constant.VariableOptionKey.MaxMessages]);

            //受信メッセージタイプ（通知形式）を取得する
            this.ReceiveMessageType = GetReceiveMessageType(parser[Constant.VariableOptionKey.ReceiveMessageType]);
        }

        private Constant.OperationModeEnum GetOperationMode(string param)
        {
            if (!int.TryParse(param, out var tmpOperationMode))
            {
                throw new ArgumentException();
            }
            // Enum.IsDefined rejects numbers such as 2 that parse but name no member.
            if (!Enum.IsDefined(typeof(Constant.OperationModeEnum), tmpOperationMode))
            {
                throw new ArgumentException();
            }

            return (Constant.OperationModeEnum)tmpOperationMode;
        }

        private string GetTopicId(string param)
        {
            // A TopicId is required only in Publish mode. In Subscribe mode a blank value is
            // returned as is.
            if (string.IsNullOrWhiteSpace(param) & this.PubSubType == Constant.OperationModeEnum.Publish)
            {
                throw new ArgumentException();
            }

            return param;
        }

        private string GetSubscriptionId(string param)
        {
            // The mirror of GetTopicId: a SubscriptionId is required only in Subscribe mode, and a
            // blank one is kept for publishers.
            if (string.IsNullOrWhiteSpace(param) & this.PubSubType == Constant.OperationModeEnum.Subscribe)
            {
                throw new ArgumentException();
            }

            return param;
        }

        private int GetPollingSpan(string param)
        {
            if (string.IsNullOrWhiteSpace(param))
            {
                return Constant.VariableOptionConst.DefaultPollingSpan;
            }
            // In Publish mode non-numeric text does not throw here. TryParse leaves 0, which then
            // fails the minimum check below, so "abc" still throws in either mode.
            if (!int.TryParse(param, out var tmpPollingSpan) & this.PubSubType == Constant.OperationModeEnum.Subscribe)
            {
                throw new ArgumentException();
            }
            // The value is in seconds, from 1 to 2147483. The upper bound keeps the multiplication
            // by 1000 inside int: 2147483 * 1000 = 2147483000, below int.MaxValue 2147483647.
            // Example: "30" passes and becomes 30000 ms.
            if (tmpPollingSpan < Constant.VariableOptionConst.MinPollingSpan || Constant.VariableOptionConst.MaxPollingSpan < tmpPollingSpan)
            {
                throw new ArgumentException();
            }

            //秒をミリ秒に変換する
            return tmpPollingSpan * 1000;
        }

        private int GetMaxMessages(string param)
        {
            if (string.IsNullOrWhiteSpace(param))
            {
                return Constant.VariableOptionConst.DefaultMaxMessages;
            }
            // As with PollingSpan, a failed parse leaves 0, which the range check of 1 to 1000
            // then rejects, so "abc" throws in both modes. "1000" passes and "1001" throws.
            if (!int.TryParse(param, out var tmpMaxMessages) & this.PubSubType == Constant.OperationModeEnum.Subscribe)
            {
                throw new ArgumentException();
            }
            if (tmpMaxMessages < Constant.VariableOptionConst.MinMaxMessages || Constant.VariableOptionConst.MaxMaxMessages < tmpMaxMessages)
            {
                throw new ArgumentException();
            }

            return tmpMaxMessages;
        }

        private Constant.ReceiveMessageTypeEnum GetReceiveMessageType(string param)
        {
            if (string.IsNullOrWhiteSpace(param))
            {
                return Constant.VariableOptionConst.DefaultReceiveMessageType;
            }

            if (!int.TryParse(param, out var tmpReceiveMessageType) & this.PubSubType == Constant.OperationModeEnum.Subscribe)
            {
                throw new ArgumentException();
            }
            // Only 0, 1 or 2 get through, mapping to All, OnMessage or Item.
            if (!Enum.IsDefined(typeof(Constant.ReceiveMessageTypeEnum), tmpReceiveMessageType))
            {
                throw new ArgumentException();
            }

            return (Constant.ReceiveMessageTypeEnum)tmpReceiveMessageType;
        }
    }
}
