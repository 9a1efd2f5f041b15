/*
 * Variable object that either answers the reserved system names or wraps a Pub/Sub publisher or
 * subscriber. FinalInitialize keeps the parent controller and creates a cancellation source. For a
 * non-reserved name under the controller, it parses the option and asks the controller's Manager
 * for a Publisher or a Subscriber, and a subscriber starts polling at once with that source's
 * token. Reading Value returns the version, the maker name or the subscriber's value; writing
 * Value sends text through the publisher. Disposing cancels the token given to polling and to
 * sends. Errors during client creation are reported through the controller's OnMessage and then
 * rethrown.
 */
using CAOPROVLib;
using Google.Api.Gax;
using Google.Api.Gax.Grpc;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Logging;
using Google.Cloud.PubSub.V1;
using Grpc.Auth;
using Grpc.Core;
using Grpc.Core.Logging;
using ORiN2.ManagedCaoProvBase;
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace CaoProv.Google.CloudPubSub
{
    [Serializable]
    [ComVisible(false)]
    public class CaoManagedProvVariable : CaoManagedProvVariableBase
    {
        /// <summary>
        /// ORiN2の予約語 バージョン
        /// </summary>
        public const string VARIABLE_NAME_VERSION = "@VERSION";

        /// <summary>
        /// ORiN2の予約語 開発者名(メーカー名)
        /// </summary>
        public const string VARIABLE_NAME_MAKER_NAME = "@MAKER_NAME";

        /// <summary>
        /// このCAOプロバイダのバージョン。
        /// </summary>
        private static string Version
        {
            get
            {
                System.Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                return String.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build);
            }
        }

        /// <summary>
        /// 開発者の名前。
        /// </summary>
        private static string MakerName
        {
            get { return "Google"; }
        }

        /// <summary>
        /// The parent cast to the controller; this is the route to its Manager and to OnMessage for
        /// error reports.
        /// </summary>
        private CaoManagedProvController _provCtrl;
        /// <summary>
        /// Assigned before parsing in CreatePubSubClient so ExceptionToOnMessage can read the mode
        /// and the topic or subscription ID when a later step fails.
        /// </summary>
        private VariableOption _variableOption;
        /// <summary>
        /// At most one of these two is set, matching the parsed mode; the Value getter and setter
        /// test them for null to choose between a read, a write or NotImplementedException.
        /// </summary>
        private Publisher _publisher;
        private Subscriber _subscriber;
        /// <summary>
        /// One source per variable, created in FinalInitialize and cancelled in
        /// DisposeUnmanagedObjects; its token is given to the polling loop and to every publish.
        /// </summary>
        private System.Threading.CancellationTokenSource _variableCTS;

        protected override void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
        {
            // Requires the parent to be the controller; the cast throws for any other parent.
            _provCtrl = (CaoManagedProvController)parent;
            _variableCTS = new System.Threading.CancellationTokenSource();

            // Names starting with @ are system variables; a registered name (case ignored) returns
            // with no setup because its value is computed on each read.
            if (this.Name.StartsWith("@"))
            {
                //システム変数
                SystemVariableInfo key = new SystemVariableInfo(this.GetObjectType(), this.Name);
                if (CaoManagedProvController.systemVariableMap.ContainsKey(key))
                {
                    return;
                }
            }
            else
            {
                //ユーザー変数
                UserVariableInfo key = new UserVariableInfo(this.GetObjectType(), this.Name);
                // A client is built only when the name has no exact entry in the map. Only "*" is
                // registered, so a name like "topic1" under the controller creates a client, while
                // the literal name "*" falls through to the final throw.
                if (!CaoManagedProvController.userVariableMap.ContainsKey(key))
                {
                    if (key.ParentObject == ParentObjectType.Controller)
                    {
                        this.CreatePubSubClient(bstrOption);
                        return;
                    }
                    else
                    {
                        throw new NotImplementedException("The method or operation is not implemented.");
                    }
                }
            }
            // Reached for unregistered system names and for a user variable named exactly "*";
            // both raise NotImplementedException.
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// PubSubのサブスクライバーかパブリッシャーを作成。
        /// </summary>
        /// <param name="bstrOption"></param>
        private void CreatePubSubClient(String bstrOption)
        {
            try
            {
                _variableOption = new VariableOption();
                _variableOption.SetVariableOption(bstrOption);

                switch (_variableOption.PubSubType)
                {
                    case Constant.OperationModeEnum.Publish:
                        this._publisher = _provCtrl._providerManager.CreatePublisher(this._variableOption);
                        break;
                    case Constant.OperationModeEnum.Subscribe:
                        _subscriber = _provCtrl._providerManager.CreateSubscriber(this._variableOption);
                        // The returned task is not awaited; polling runs in the background with
                        // _variableCTS's token, which DisposeUnmanagedObjects cancels.
                        _subscriber.PollingMessageAsync(_variableCTS.Token);
                        break;
                    default:
                        // Any mode other than Publish or Subscribe raises ArgumentException here.
                        throw new ArgumentException();
                }
            }
            catch (AggregateException ae)
            {
                // Each inner exception becomes its own error message, then the bare throw rethrows
                // the aggregate with its original stack.
                foreach (var exception in ae.InnerExceptions)
                {
                    this.ExceptionToOnMessage(exception);
                }
                throw;
            }
            catch (Exception e)
            {
                this.ExceptionToOnMessage(e);
                throw;
            }
        }

        /// <summary>
        /// 例外をイベントを使って通知。
        /// </summary>
        /// <param name="exception"></param>
        private void ExceptionToOnMessage(Exception exception)
        {
            // The error is tagged with the topic ID in publish mode and the subscription ID in
            // subscribe mode.
            switch (_variableOption.PubSubType)
            {
                case Constant.OperationModeEnum.Publish:
                    Model.ErrorOnMessageModel publishError = new Model.ErrorOnMessageModel(exception, _variableOption.TopicId);
                    // Goes through the controller's OnMessage, so nothing is raised to the client
                    // when events are disabled in the connect option.
                    _provCtrl.OnMessage(publishError);
                    break;
                case Constant.OperationModeEnum.Subscribe:
                    Model.ErrorOnMessageModel subscribeError = new Model.ErrorOnMessageModel(exception, _variableOption.SubscriptionId);
                    _provCtrl.OnMessage(subscribeError);
                    break;
                default:
                    throw new ArgumentException();
            }
        }

        protected override void DisposeManagedObjects()
        {
        }

        protected override void DisposeUnmanagedObjects()
        {
            // Cancels the token shared by the subscriber's polling and any publish in progress;
            // nothing else is released.
            _variableCTS.Cancel();
        }

        public override int Attribute
        {
            get { return 0; }
        }

        public override string Help
        {
            get { return ""; }
        }

        public override int Microsecond
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override object Value
        {
            get
            {
                // The @ prefix makes the same split as FinalInitialize: reserved names are
                // answered locally, and all other names go to the subscriber.
                object val = null;
                if (this.Name.StartsWith("@"))
                {
                    val = this.GetSystemVariableValue();
                }
                else
                {
                    val = this.GetUserVariableValue();
                }
                return ManagedCaoProvUtility.ConvertDecimalToCy(val);
            }
            set
            {
                // Writing a reserved name always ends in NotImplementedException from
                // PutSystemVariableValue; other names go to the publisher.
                if (this.Name.StartsWith("@"))
                {
                    this.PutSystemVariableValue(value);
                }
                else
                {
                    this.PutUserVariableValue(value);
                }
            }
        }

        /// <summary>
        /// Type tests run in order against the five provider classes; a parent of any other type,
        /// or null, raises InvalidOperationException.
        /// </summary>
        private ParentObjectType GetObjectType()
        {
            if (this.Parent is CaoManagedProvController)
            {
                return ParentObjectType.Controller;
            }
            if (this.Parent is CaoManagedProvTask)
            {
                return ParentObjectType.Task;
            }
            if (this.Parent is CaoManagedProvRobot)
            {
                return ParentObjectType.Robot;
            }
            if (this.Parent is CaoManagedProvExtension)
            {
                return ParentObjectType.Extension;
            }
            if (this.Parent is CaoManagedProvFile)
            {
                return ParentObjectType.File;
            }
            throw new InvalidOperationException();
        }

        private SystemVariableInfo GetSystemVariableInfo()
        {
            SystemVariableInfo key = new SystemVariableInfo(this.GetObjectType(), this.Name);
            if (!CaoManagedProvController.systemVariableMap.ContainsKey(key))
            {
                throw new NotImplementedException();
            }
            return key;
        }

        /// <summary>
        /// Falls back to the parent's wildcard entry when the exact name is missing; with the
        /// controller's maps, any controller-level name resolves to (Controller, "*"), and names
        /// under other parents raise NotImplementedException.
        /// </summary>
        private UserVariableInfo GetUserVariableInfo()
        {
            UserVariableInfo key = new UserVariableInfo(this.GetObjectType(), this.Name);
            if (!CaoManagedProvController.userVariableMap.ContainsKey(key))
            {
                key = new UserVariableInfo(this.GetObjectType(), "*");
                if (!CaoManagedProvController.userVariableMap.ContainsKey(key))
                {
                    throw new NotImplementedException();
                }
            }
            return key;
        }

        private object GetSystemVariableValue()
        {
            SystemVariableInfo key = this.GetSystemVariableInfo();
            // Upper-casing lets the switch match the upper-case constants however the client
            // spelled the name, for example "@maker_name".
            string name = key.Name.ToUpper();
            bool notImplemented = false;
            object value = null;
            switch (key.ParentObject)
            {
                case ParentObjectType.Controller:
                    switch (name)
                    {
                        case CaoManagedProvVariable.VARIABLE_NAME_MAKER_NAME:
                            {
                                value = CaoManagedProvVariable.MakerName;
                                break;
                            }
                        case CaoManagedProvVariable.VARIABLE_NAME_VERSION:
                            {
                                value = CaoManagedProvVariable.Version;
                                break;
                            }
                        default:
                            {
                                notImplemented = true;
                                break;
                            }
                    }
                    break;

                case ParentObjectType.Extension:
                    {
                        notImplemented = true;
                        break;
                    }
                case ParentObjectType.File:
                    {
                        notImplemented = true;
                        break;
                    }
                case ParentObjectType.Robot:
                    {
                        notImplemented = true;
                        break;
                    }
                case ParentObjectType.Task:
                    {
                        notImplemented = true;
                        break;
                    }
                default:
                    {
                        notImplemented = true;
                        break;
                    }
            }

            // The flag gathers every unsupported combination into one throw; a supported name
            // skips it and returns its value.
            if (notImplemented)
            {
                throw new NotImplementedException();
            }

            return value;
        }

        private object GetUserVariableValue()
        {
            UserVariableInfo key = this.GetUserVariableInfo();
            string name = key.Name.ToUpper();
            bool notImplemented = false;
            object value = null;
            switch (key.ParentObject)
            {
                case ParentObjectType.Controller:
                    {
                        // Only a subscribe-mode variable has a subscriber, so reading a
                        // publish-mode variable raises NotImplementedException.
                        if (_subscriber != null)
                        {
                            //コントローラ変数
                            value = _subscriber.GetValue();
                        }
                        else
                        {
                            notImplemented = true;
                        }
                        break;
                    }
                case ParentObjectType.Extension:
                    {
                        notImplemented = true;
                        break;
                    }
                case ParentObjectType.File:
                    {
                        notImplemented = true;
                        break;
                    }
                case ParentObjectType.Robot:
                    {
                        notImplemented = true;
                        break;
                    }
                case ParentObjectType.Task:
                    {
                        notImplemented = true;
                        break;
                    }
                default:
                    {
                        notImplemented = true;
                        break;
                    }
            }

            if (notImplemented)
            {
                throw new NotImplementedException();
            }

            return value;
        }

        private void PutSystemVariableValue(object value)
        {
            SystemVariableInfo key = this.GetSystemVariableInfo();
            string name = key.Name.ToUpper();

            bool notImplemented = false;
            switch (key.ParentObject)
            {
                case ParentObjectType.Controller:
                    {
                        notImplemented = true;
                        break;
                    }
                case ParentObjectType.Extension:
                    {
                        notImplemented = true;
                        break;
                    }
                case ParentObjectType.File:
                    {
                        notImplemented = true;
                        break;
                    }
                case ParentObjectType.Robot:
                    {
                        notImplemented = true;
                        break;
                    }
                case ParentObjectType.Task:
                    {
                        notImplemented = true;
                        break;
                    }
                default:
                    {
                        notImplemented = true;
                        break;
                    }
            }

            if (notImplemented)
            {
                throw new NotImplementedException();
            }
        }

        private void PutUserVariableValue(object value)
        {
            UserVariableInfo key = this.GetUserVariableInfo();
            string name = key.Name.ToUpper();

            bool notImplemented = false;
            switch (key.ParentObject)
            {
                case ParentObjectType.Controller:
                    {
                        // Only a publish-mode variable has a publisher, so writing to a
                        // subscribe-mode variable raises NotImplementedException.
                        if (this._publisher != null)
                        {
                            // The value is sent as its ToString() text, so 42 goes out as "42"; a
                            // null value throws NullReferenceException first. The shared token
                            // lets disposal cancel a send.
                            _publisher.PutValue(value.ToString(), _variableCTS.Token);
                        }
                        else
                        {
                            notImplemented = true;
                        }
                        break;
                    }
                case ParentObjectType.Extension:
                    {
                        notImplemented = true;
                        break;
                    }
                case ParentObjectType.File:
                    {
                        notImplemented = true;
                        break;
                    }
                case ParentObjectType.Robot:
                    {
                        notImplemented = true;
                        break;
                    }
                case ParentObjectType.Task:
                    {
                        notImplemented = true;
                        break;
                    }
                default:
                    {
                        notImplemented = true;
                        break;
                    }
            }

            if (notImplemented)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Public parameterless constructor used by the factories with new; all setup waits for
        /// FinalInitialize.
        /// </summary>
        public CaoManagedProvVariable()
        {
        }
    }
}
