// Stand-in for the object bases of the ORiN2 SDK's ORiN2.ManagedCaoProvBase library: each holds
// only the members that the provider overrides, and the variable base also the engine's call that
// initializes it.
namespace ORiN2.ManagedCaoProvBase
{
    /// <summary>
    /// Base of a variable object.
    /// </summary>
    public abstract class CaoManagedProvVariableBase : CaoManagedProvBase
    {
        internal void Initialize(string name, string option, CaoManagedProvBase parent)
        {
            this.FinalInitialize(name, option, parent);
        }

        protected abstract void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent);

        public abstract int Attribute { get; }

        public abstract string Help { get; }

        public abstract int Microsecond { get; }

        public abstract object Value { get; set; }
    }

    /// <summary>
    /// Base of a command object.
    /// </summary>
    public abstract class CaoManagedProvCommandBase : CaoManagedProvBase
    {
        protected abstract void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent);

        public abstract int Attribute { get; }

        public abstract void Cancel();

        public abstract object Execute(int lOption);

        public abstract string Help { get; }

        public abstract object ID { get; set; }

        public abstract object Parameters { get; set; }

        public abstract int State { get; }

        public abstract int Timeout { get; set; }
    }

    /// <summary>
    /// Base of an extension object.
    /// </summary>
    public abstract class CaoManagedProvExtensionBase : CaoManagedProvBase
    {
        protected abstract void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent);

        public abstract int Attribute { get; }

        protected abstract object FinalExecute(string bstrCommand, object vntParam);

        public abstract string Help { get; }

        public abstract object ID { get; set; }

        public abstract object get_VariableNames(string bstrOption);

        protected abstract CaoManagedProvVariableBase CreateVariable(string name, string option);
    }

    /// <summary>
    /// Base of a file object.
    /// </summary>
    public abstract class CaoManagedProvFileBase : CaoManagedProvBase
    {
        protected abstract void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent);

        public abstract int Attribute { get; }

        public abstract void Copy(string bstrName, string bstrOption);

        public abstract object DateCreated { get; }

        public abstract object DateLastAccessed { get; }

        public abstract object DateLastModified { get; }

        public abstract void Delete(string bstrOption);

        protected abstract object FinalExecute(string bstrCommand, object vntParam);

        public abstract string Help { get; }

        public abstract object ID { get; set; }

        public abstract void Move(string bstrName, string bstrOption);

        public abstract string Path { get; }

        public abstract string Run(string bstrOption);

        public abstract int Size { get; }

        public abstract string Type { get; }

        public abstract object Value { get; set; }

        public abstract object get_FileNames(string bstrOption);

        public abstract object get_VariableNames(string bstrOption);

        protected abstract CaoManagedProvFileBase CreateFile(string name, string option);

        protected abstract CaoManagedProvVariableBase CreateVariable(string name, string option);
    }

    /// <summary>
    /// Base of a robot object.
    /// </summary>
    public abstract class CaoManagedProvRobotBase : CaoManagedProvBase
    {
        protected abstract void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent);

        public abstract void Accelerate(int lAxis, float fAccel, float fDecel);

        public abstract int Attribute { get; }

        public abstract void Change(string bstrName);

        public abstract void Chuck(string bstrOption);

        public abstract void Drive(int lNo, float fMov, string bstrOpt);

        protected abstract object FinalExecute(string bstrCommand, object vntParam);

        public abstract void GoHome();

        public abstract void Halt(string bstrOption);

        public abstract string Help { get; }

        public abstract void Hold(string bstrOption);

        public abstract object ID { get; set; }

        public abstract void Move(int lComp, object vntPose, string bstrOpt);

        public abstract void Rotate(object vntRotSuf, float fDeg, object vntPivot, string bstrOpt);

        public abstract void Speed(int lAxis, float fSpeed);

        public abstract void Unchuck(string bstrOption);

        public abstract void Unhold(string bstrOption);

        public abstract object get_VariableNames(string bstrOption);

        protected abstract CaoManagedProvVariableBase CreateVariable(string name, string option);
    }

    /// <summary>
    /// Base of a task object.
    /// </summary>
    public abstract class CaoManagedProvTaskBase : CaoManagedProvBase
    {
        protected abstract void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent);

        public abstract int Attribute { get; }

        public abstract void Delete(string bstrOption);

        protected abstract object FinalExecute(string bstrCommand, object vntParam);

        public abstract string FileName { get; }

        public abstract string Help { get; }

        public abstract object ID { get; set; }

        public abstract void Start(int lMode, string bstrOption);

        public abstract void Stop(int lMode, string bstrOption);

        public abstract object get_VariableNames(string bstrOption);

        protected abstract CaoManagedProvVariableBase CreateVariable(string name, string option);
    }

    /// <summary>
    /// Base of the message object that an OnMessage event carries.
    /// </summary>
    public abstract class CaoManagedProvMessageBase : CaoManagedProvBase
    {
        public abstract void Clear();

        public abstract void Reply(object vntData);

        public abstract object DateTime { get; }

        public abstract string Description { get; }

        public abstract string Destination { get; }

        public abstract int Number { get; }

        public abstract string Source { get; }

        public abstract object Value { get; }
    }
}
