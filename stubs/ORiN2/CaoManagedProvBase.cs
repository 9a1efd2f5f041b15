// Stand-in for the ORiN2 SDK's ORiN2.ManagedCaoProvBase library and for the CAO engine's side of
// it: the engine's calls are the public members that the provider does not override.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ORiN2.ManagedCaoProvBase
{
    /// <summary>
    /// Common base of every CAO object: its name, its parent and its release.
    /// </summary>
    public abstract class CaoManagedProvBase : IDisposable
    {
        /// <summary>
        /// The name that the engine gave the object.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// The object that created this one; null for a controller.
        /// </summary>
        public CaoManagedProvBase Parent { get; internal set; }

        /// <summary>
        /// Releases the object, as the engine does when its client lets it go.
        /// </summary>
        public void Dispose()
        {
            this.DisposeManagedObjects();
            this.DisposeUnmanagedObjects();
        }

        protected abstract void DisposeManagedObjects();

        protected abstract void DisposeUnmanagedObjects();
    }

    /// <summary>
    /// Base of a provider's controller, with the engine's connect, add-variable and disconnect calls.
    /// </summary>
    public abstract class CaoManagedProvControllerBase : CaoManagedProvBase
    {
        private readonly List<CaoManagedProvVariableBase> _variables = new List<CaoManagedProvVariableBase>();

        /// <summary>
        /// Raised by FireOnMessage with the message object and its error level.
        /// </summary>
        public event Action<CaoManagedProvMessageBase, int> MessageFired;

        /// <summary>
        /// Connects the controller with the engine's name and option string.
        /// </summary>
        public void Connect(string name, string option)
        {
            this.Name = name;
            this.FinalConnect(name, option);
        }

        /// <summary>
        /// Adds a variable: creates it, names it, sets its parent and initializes it.
        /// </summary>
        public CaoManagedProvVariableBase AddVariable(string name, string option)
        {
            var variable = this.CreateVariable(name, option);
            variable.Name = name;
            variable.Parent = this;
            variable.Initialize(name, option, this);
            this._variables.Add(variable);
            return variable;
        }

        /// <summary>
        /// Releases one variable of this controller.
        /// </summary>
        public void Release(CaoManagedProvVariableBase variable)
        {
            this._variables.Remove(variable);
            variable.Dispose();
        }

        /// <summary>
        /// Releases every variable, then disconnects.
        /// </summary>
        public void Disconnect()
        {
            foreach (var variable in this._variables.ToArray())
            {
                this.Release(variable);
            }
            this.FinalDisconnect();
        }

        protected void FireOnMessage(CaoManagedProvMessageBase message, int errorLevel)
        {
            this.MessageFired?.Invoke(message, errorLevel);
        }

        /// <summary>
        /// Does what regasm does: calls the [ComRegisterFunction] of each COM-visible class.
        /// </summary>
        public static void RegisterComServer(Assembly assembly)
        {
            InvokeComFunction(assembly, typeof(ComRegisterFunctionAttribute));
        }

        /// <summary>
        /// Does what regasm /u does: calls the [ComUnregisterFunction] of each COM-visible class.
        /// </summary>
        public static void UnregisterComServer(Assembly assembly)
        {
            InvokeComFunction(assembly, typeof(ComUnregisterFunctionAttribute));
        }

        private static void InvokeComFunction(Assembly assembly, Type attributeType)
        {
            foreach (var type in assembly.GetTypes())
            {
                // Mono lacks Marshal.IsTypeVisibleFromCom: a public class is visible unless its
                // ComVisible attribute, or else its assembly's, says false.
                var visible = type.GetCustomAttribute<ComVisibleAttribute>() ?? assembly.GetCustomAttribute<ComVisibleAttribute>();
                if (!type.IsClass || !type.IsPublic || (visible != null && !visible.Value))
                {
                    continue;
                }
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.IsDefined(attributeType, false))
                    {
                        method.Invoke(null, new object[] { type });
                    }
                }
            }
        }

        protected abstract void FinalConnect(string bstrName, string bstrOption);

        protected abstract void FinalDisconnect();

        protected abstract object FinalExecute(string command, object data);

        public abstract int Attribute { get; }

        public abstract string Help { get; }

        public abstract object get_CommandNames(string bstrOption);

        public abstract object get_ExtensionNames(string bstrOption);

        public abstract object get_FileNames(string bstrOption);

        public abstract object get_RobotNames(string bstrOption);

        public abstract object get_TaskNames(string bstrOption);

        public abstract object get_VariableNames(string bstrOption);

        protected abstract CaoManagedProvCommandBase CreateCommand(string name, string option);

        protected abstract CaoManagedProvExtensionBase CreateExtension(string name, string option);

        protected abstract CaoManagedProvFileBase CreateFile(string name, string option);

        protected abstract CaoManagedProvRobotBase CreateRobot(string name, string option);

        protected abstract CaoManagedProvTaskBase CreateTask(string name, string option);

        protected abstract CaoManagedProvVariableBase CreateVariable(string name, string option);
    }

    /// <summary>
    /// Base of a controller served by an out-of-process (exe) COM server.
    /// </summary>
    public abstract class CaoManagedProvOutprocessControllerBase : CaoManagedProvControllerBase
    {
        private const string ClassesKey = @"Software\Classes\";

        /// <summary>
        /// Writes the ProgId's CLSID and the CLSID's LocalServer32 under HKEY_CURRENT_USER.
        /// </summary>
        protected static void RegasmRegisterLocalServer(Type type, string progId, string description)
        {
            string clsid = type.GUID.ToString("B").ToUpperInvariant();
            using (var key = Registry.CurrentUser.CreateSubKey(ClassesKey + progId))
            {
                key.SetValue(string.Empty, description);
                using (var clsidKey = key.CreateSubKey("CLSID"))
                {
                    clsidKey.SetValue(string.Empty, clsid);
                }
            }
            using (var key = Registry.CurrentUser.CreateSubKey(ClassesKey + @"CLSID\" + clsid))
            {
                key.SetValue(string.Empty, description);
                using (var serverKey = key.CreateSubKey("LocalServer32"))
                {
                    serverKey.SetValue(string.Empty, type.Assembly.Location);
                }
                using (var progIdKey = key.CreateSubKey("ProgID"))
                {
                    progIdKey.SetValue(string.Empty, progId);
                }
            }
        }

        /// <summary>
        /// Deletes what RegasmRegisterLocalServer wrote for the type.
        /// </summary>
        protected static void RegasmUnregisterLocalServer(Type type)
        {
            string clsid = type.GUID.ToString("B").ToUpperInvariant();
            Registry.CurrentUser.DeleteSubKeyTree(ClassesKey + Marshal.GenerateProgIdForType(type), false);
            Registry.CurrentUser.DeleteSubKeyTree(ClassesKey + @"CLSID\" + clsid, false);
        }
    }
}
