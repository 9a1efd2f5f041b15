/*
 * Owns the shared Pub/Sub connection and builds the publish and subscribe wrappers for the
 * provider. SetControllerOption must run first. It creates the PubSubManager from the controller
 * options and binds it to this manager's cancellation token, and both create methods use that
 * PubSubManager. Every wrapper receives the same onMessage callback, so all events flow to one
 * sink. Cancel signals the token that was given to the PubSubManager.
 */
using GoogleCloudPubSub.PubSub;
using GoogleCloudPubSub.Publish;
using GoogleCloudPubSub.Subscribe;
using System;
using System.Threading;

namespace CaoProv.Google.CloudPubSub
{
    /// <summary>
    /// 全体管理クラス
    /// </summary>
    internal class Manager
    {
        private PubSubManager _pubSubManager;

        /// <summary>
        /// Each create call overwrites these fields, so they hold only the most recently created
        /// publisher or subscriber. The returned wrappers keep their own references.
        /// </summary>
        private IPublisher _publisher;
        private ISubscriber _subscriber;

        private readonly Action<Model.OnMessageModel> _onMessage;

        /// <summary>
        /// タスク停止に使用するキャンセルトークン
        /// </summary>
        internal readonly CancellationTokenSource _cts;

        /// <summary>
        /// Managerのコンストラクタ
        /// </summary>
        internal Manager(Action<Model.OnMessageModel> onMessage)
        {
            this._onMessage = onMessage;
            this._cts = new CancellationTokenSource();
        }

        /// <summary>
        /// 利用中のスレッドを停止する
        /// </summary>
        internal void Cancel()
        {
            this._cts.Cancel();
        }

        /// <summary>
        /// ControllerOptionから利用する情報を設定する
        /// </summary>
        /// <param name="controllerOption">Controllerから利用するControllerOption</param>
        internal void SetControllerOption(ControllerOption controllerOption)
        {
            // Calling this again replaces the PubSubManager. Wrappers already created keep the
            // library objects they were built with.
            this._pubSubManager = new PubSubManager(controllerOption.GetPubSubOption(), this._cts.Token);
        }

        /// <summary>
        /// Publishクラスを生成する
        /// </summary>
        /// <param name="variableOption">アクセスするVariableOption</param>
        /// <returns>生成したPublishクラス</returns>
        internal Publisher CreatePublisher(VariableOption variableOption)
        {
            this._publisher = this._pubSubManager.CreatePublisher(variableOption.TopicId);
            return new Publisher(this._publisher, variableOption, this._onMessage);
        }

        /// <summary>
        /// Subscribeクラスを生成する
        /// </summary>
        /// <param name="variableOption">アクセスするVariableOption</param>
        /// <returns>生成したSubscribeクラス</returns>
        internal Subscriber CreateSubscriber(VariableOption variableOption)
        {
            this._subscriber = this._pubSubManager.CreateSubscriber(variableOption.SubscriptionId, variableOption.MaxMessages);
            return new Subscriber(this._subscriber, variableOption, this._onMessage);
        }
    }
}
