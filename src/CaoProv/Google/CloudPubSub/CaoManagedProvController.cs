/*
 * COM-registered controller that connects to the Pub/Sub layer and forwards its events to the
 * client. FinalConnect builds a Manager with OnMessage as its callback, parses the connect option
 * into a ControllerOption and hands that option to the manager. Variables created under this
 * controller later reach the manager through the internal fields to make publishers and
 * subscribers. The constructor fills the static system and user variable maps once, for all
 * instances; the other provider objects read those maps to list and resolve names. FinalDisconnect
 * cancels the manager's work.
 */
using CAOPROVLib;
using static CaoProv.Google.CloudPubSub.Model;
using Google.Api.Gax;
using Google.Api.Gax.Grpc;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Protobuf;
using Grpc.Auth;
using Grpc.Core;
using ORiN2.ManagedCaoProvBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace CaoProv.Google.CloudPubSub
{
    [Serializable]
    [ComVisible(true)]
    [Guid("856d8e51-9d15-4246-b426-678e0ffce92c")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("CaoProv.Google.CloudPubSub")]
    [ComSourceInterfaces(typeof(CAOPROVLib._ICaoProvControllerEvents))]
    public class CaoManagedProvController : CaoManagedProvOutprocessControllerBase
    {
        /// <summary>
        /// Both fields are set only in FinalConnect, which must run before FinalDisconnect,
        /// OnMessage or any variable that reaches the manager through them.
        /// </summary>
        internal Manager _providerManager;
        internal ControllerOption _controllerOption;

        public CaoManagedProvController()
        {
            // The lock stops two controllers built at the same moment from both seeing a null map
            // and filling it twice; the null checks limit the fill to the first instance.
            lock (_initializeSyncRoot)
            {
                if (systemVariableMap == null)
                {
                    systemVariableMap = new Dictionary<SystemVariableInfo, SystemVariableInfo>();
                    // Registers @VERSION and @MAKER_NAME under the Controller parent; these are
                    // the names that get_VariableNames lists and that variables answer on read.
                    this.InitializeSystemVariableMap();
                }

                if (userVariableMap == null)
                {
                    userVariableMap = new Dictionary<UserVariableInfo, UserVariableInfo>();
                    this.InitializeUserVariableMap();
                }
            }
        }

        /// <summary>
        /// Indexer assignment instead of Add, so registering the same parent and name twice (names
        /// compared without regard to case) overwrites the entry instead of throwing.
        /// </summary>
        private void AddSystemVariable(ParentObjectType type, string name)
        {
            SystemVariableInfo info = new SystemVariableInfo(type, name);
            systemVariableMap[info] = info;
        }

        private void InitializeSystemVariableMap()
        {
            this.AddSystemVariable(ParentObjectType.Controller, CaoManagedProvVariable.VARIABLE_NAME_VERSION);
            this.AddSystemVariable(ParentObjectType.Controller, CaoManagedProvVariable.VARIABLE_NAME_MAKER_NAME);
        }

        private void AddUserVariable(ParentObjectType type, string name)
        {
            UserVariableInfo info = new UserVariableInfo(type, name);
            userVariableMap[info] = info;
        }

        /// <summary>
        /// Registers one wildcard entry "*" for the Controller parent; a variable falls back to it
        /// when its own name has no exact entry, so any non-reserved name under the controller
        /// resolves.
        /// </summary>
        private void InitializeUserVariableMap()
        {
            try
            {
                string[] names = new string[] { "*" };
                foreach (string name in names)
                {
                    this.AddUserVariable(ParentObjectType.Controller, name);
                }
            }
            catch (Exception exception)
            {
                // Rethrown as ArgumentException with the same message text, so callers see one
                // exception type from the map fill.
                throw new ArgumentException(exception.Message);
            }
        }

        #region COM登録時の動作

        [ComRegisterFunction]
        internal static void RegisterFunction(Type type)
        {
            //標準実装なので変更しない
            RegasmRegisterLocalServer(type, "CaoProv.Google.CloudPubSub", "Google CloudPubSub CAO Provider");
        }

        [ComUnregisterFunction]
        internal static void UnregisterFunction(Type type)
        {
            //標準実装なので変更しない
            RegasmUnregisterLocalServer(type);
        }

        #endregion

        /// <summary>
        /// Order matters: the option is parsed before it reaches the manager, and the manager must
        /// exist before any variable calls CreatePublisher or CreateSubscriber on it.
        /// </summary>
        protected override void FinalConnect(string bstrName, string bstrOption)
        {
            try
            {
                this._providerManager = new Manager(this.OnMessage);
                this._controllerOption = new ControllerOption();
                this._controllerOption.SetControllerOption(bstrOption);
                this._providerManager.SetControllerOption(this._controllerOption);
            }
            catch (AggregateException e)
            {
                // Inner exceptions are scanned in order; the first OAuth token response error is
                // rethrown as AuthenticationException with its message, and if none is found the
                // aggregate is rethrown unchanged.
                foreach(var exception in e.InnerExceptions)
                {
                    if (exception is TokenResponseException)
                    {
                        throw new AuthenticationException(exception.Message);
                    }
                }
                throw;
            }
            catch
            {
                throw;
            }
        }

        protected override void FinalDisconnect()
        {
            // Cancels the manager's running work; each variable keeps its own cancellation source,
            // which is cancelled when that variable is disposed.
            _providerManager.Cancel();
        }

        protected override void DisposeManagedObjects()
        {
        }

        protected override void DisposeUnmanagedObjects()
        {
        }

        public override int Attribute
        {
            get { return 0; }
        }

        /// <summary>
        /// Controller-level Execute raises NotImplementedException for every command name; the name
        /// lookups below do the same, apart from get_VariableNames.
        /// </summary>
        protected override object FinalExecute(string command, object data)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override string Help
        {
            get { return ""; }
        }

        public override object get_CommandNames(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override object get_ExtensionNames(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override object get_FileNames(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override object get_RobotNames(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override object get_TaskNames(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Lists only system variables registered with the Controller parent, so the wildcard user
        /// entry never appears; with the maps built above the result holds the two reserved names.
        /// bstrOption is ignored.
        /// </summary>
        public override object get_VariableNames(string bstrOption)
        {
            List<string> names = new List<string>();
            foreach (SystemVariableInfo key in systemVariableMap.Keys)
            {
                if (key.ParentObject == ParentObjectType.Controller)
                {
                    names.Add(key.Name);
                }
            }

            return names.ToArray();
        }

        /// <summary>
        /// Each factory ignores name and option and returns a fresh object; naming and option
        /// parsing happen later in that object's FinalInitialize.
        /// </summary>
        protected override CaoManagedProvCommandBase CreateCommand(string name, string option)
        {
            return new CaoManagedProvCommand();
        }

        protected override CaoManagedProvExtensionBase CreateExtension(string name, string option)
        {
            return new CaoManagedProvExtension();
        }

        protected override CaoManagedProvFileBase CreateFile(string name, string option)
        {
            return new CaoManagedProvFile();
        }

        protected override CaoManagedProvRobotBase CreateRobot(string name, string option)
        {
            return new CaoManagedProvRobot();
        }

        protected override CaoManagedProvTaskBase CreateTask(string name, string option)
        {
            return new CaoManagedProvTask();
        }

        protected override CaoManagedProvVariableBase CreateVariable(string name, string option)
        {
            return new CaoManagedProvVariable();
        }

        /// <summary>
        /// OnMessageイベントを上るための関数。
        /// </summary>
        /// <param name="onMessage"></param>
        internal void OnMessage(OnMessageModel onMessage)
        {
            // When the connect option disables events, every message is dropped here, including
            // error reports sent by variables.
            if (this._controllerOption.EventDisable)
            {
                return;
            }

            try
            {
                // Type number, value, time, description and destination are copied from the model
                // and the source is left empty; ErrorLevel is passed to FireOnMessage separately.
                CaoManagedProvMessage message = new CaoManagedProvMessage(onMessage.MessageTypeNumber, onMessage.Value, onMessage.Datetime, onMessage.Description, string.Empty, onMessage.Destination);
                this.FireOnMessage(message, onMessage.ErrorLevel);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Static and shared by all provider objects; the first controller constructor fills both
        /// maps, and every other use in these files only reads them.
        /// </summary>
        public static Dictionary<SystemVariableInfo, SystemVariableInfo> systemVariableMap = null;
        public static Dictionary<UserVariableInfo, UserVariableInfo> userVariableMap = null;

        private static readonly object _initializeSyncRoot = new object();

    }
}
