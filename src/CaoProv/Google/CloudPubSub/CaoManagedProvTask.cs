/*
 * Task object created by the controller's CreateTask. FinalInitialize raises
 * NotImplementedException, as do starting, stopping, deleting, executing and the descriptive
 * properties, so callers receive that exception from them. get_VariableNames filters the
 * controller's static system variable map for the Task parent, and CreateVariable returns a new
 * variable.
 */
using ORiN2.ManagedCaoProvBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace CaoProv.Google.CloudPubSub
{
    [Serializable]
    [ComVisible(false)]
    public class CaoManagedProvTask : CaoManagedProvTaskBase
    {
        //このクラスのコンストラクタはpublicであることが必要です
        public CaoManagedProvTask()
        {
        }

        /// <summary>
        /// Initialization fails for every name and option because this raises straight away.
        /// </summary>
        protected override void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        protected override void DisposeManagedObjects()
        {

        }

        protected override void DisposeUnmanagedObjects()
        {

        }

        public override int Attribute
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override void Delete(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        protected override object FinalExecute(string bstrCommand, object vntParam)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override string FileName
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override string Help
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override object ID
        {
            get
            {
                throw new NotImplementedException("The method or operation is not implemented.");
            }
            set
            {
                throw new NotImplementedException("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Start and Stop ignore mode and option and raise NotImplementedException.
        /// </summary>
        public override void Start(int lMode, string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override void Stop(int lMode, string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// The controller constructor registers no Task entries, so the loop adds nothing and an
        /// empty array is returned; if no controller has been built yet the map is null and this
        /// throws.
        /// </summary>
        public override object get_VariableNames(string bstrOption)
        {
            List<string> names = new List<string>();
            foreach (SystemVariableInfo key in CaoManagedProvController.systemVariableMap.Keys)
            {
                if (key.ParentObject == ParentObjectType.Task)
                {
                    names.Add(key.Name);
                }
            }
            return names.ToArray();
        }

        /// <summary>
        /// Name and option are ignored here; the variable parses its own option in FinalInitialize.
        /// </summary>
        protected override CaoManagedProvVariableBase CreateVariable(string name, string option)
        {
            return new CaoManagedProvVariable();
        }
    }
}
