// Stand-in for the ORiN2 SDK's ExeCOMServer, and for COM and the CAO engine behind it: Run takes
// the engine's calls as lines on standard input and prints every OnMessage event.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ORiN2.ManagedCaoProvBase
{
    /// <summary>
    /// Serves one controller class. Input lines: <c>AddController name option</c>,
    /// <c>AddVariable name option</c>, <c>Put name value</c>, <c>Get name</c>, <c>VariableNames</c>,
    /// <c>Release name</c>, <c>Disconnect</c>.
    /// </summary>
    public class ExeCOMServer
    {
        private readonly Type _controllerType;
        private readonly Dictionary<string, CaoManagedProvVariableBase> _variables = new Dictionary<string, CaoManagedProvVariableBase>();
        private CaoManagedProvControllerBase _controller;

        private ExeCOMServer(Type controllerType)
        {
            this._controllerType = controllerType;
        }

        /// <summary>
        /// The server made by Initialize.
        /// </summary>
        public static ExeCOMServer Instance { get; private set; }

        /// <summary>
        /// Registers the controller class that the server creates.
        /// </summary>
        public static void Initialize(Type controllerType)
        {
            Instance = new ExeCOMServer(controllerType);
        }

        /// <summary>
        /// Reads calls from standard input until Disconnect or the end of input.
        /// </summary>
        public void Run()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string[] parts = line.Trim().Split(new[] { ' ' }, 3);
                if (parts[0].Length == 0)
                {
                    continue;
                }
                try
                {
                    if (this.Execute(parts[0], parts.Length > 1 ? parts[1] : string.Empty, parts.Length > 2 ? parts[2] : string.Empty))
                    {
                        return;
                    }
                }
                catch (AggregateException e)
                {
                    foreach (var inner in e.InnerExceptions)
                    {
                        Console.WriteLine("{0}: {1}", inner.GetType().FullName, inner.Message);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("{0}: {1}", e.GetType().FullName, e.Message);
                }
            }
        }

        /// <summary>
        /// Runs one call; true when the session ends.
        /// </summary>
        private bool Execute(string command, string name, string argument)
        {
            switch (command)
            {
                case "AddController":
                    this._controller = (CaoManagedProvControllerBase)Activator.CreateInstance(this._controllerType);
                    this._controller.MessageFired += PrintMessage;
                    this._controller.Connect(name, argument);
                    break;
                case "AddVariable":
                    this._variables[name] = this._controller.AddVariable(name, argument);
                    break;
                case "Put":
                    this._variables[name].Value = argument;
                    break;
                case "Get":
                    // A name that was not added, such as a system variable, is added without option.
                    if (!this._variables.ContainsKey(name))
                    {
                        this._variables[name] = this._controller.AddVariable(name, string.Empty);
                    }
                    PrintValue(this._variables[name].Value);
                    break;
                case "VariableNames":
                    PrintValue(this._controller.get_VariableNames(string.Empty));
                    break;
                case "Release":
                    this._controller.Release(this._variables[name]);
                    this._variables.Remove(name);
                    break;
                case "Disconnect":
                    this._controller.Disconnect();
                    return true;
                default:
                    Console.WriteLine("Unknown call: {0}", command);
                    break;
            }
            return false;
        }

        private static void PrintValue(object value)
        {
            if (value is IEnumerable list && !(value is string))
            {
                foreach (var item in list)
                {
                    Console.WriteLine(item);
                }
                return;
            }
            Console.WriteLine(value);
        }

        private static void PrintMessage(CaoManagedProvMessageBase message, int errorLevel)
        {
            Console.WriteLine("OnMessage number={0} level=0x{1:X} description={2} destination={3} value={4}",
                message.Number, errorLevel, message.Description, message.Destination, message.Value);
        }
    }
}
