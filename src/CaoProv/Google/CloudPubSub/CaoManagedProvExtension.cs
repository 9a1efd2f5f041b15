/*
 * Extension object created by the controller's CreateExtension. Its FinalInitialize raises
 * NotImplementedException, so initialization fails for every name, and Attribute, Help, ID and
 * Execute raise the same exception. get_VariableNames filters the controller's static system
 * variable map for the Extension parent; the controller registers no such entries, so the result
 * is an empty array.
 */
using ORiN2.ManagedCaoProvBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace CaoProv.Google.CloudPubSub
{
    [Serializable]
    [ComVisible(false)]
    public class CaoManagedProvExtension : CaoManagedProvExtensionBase
    {
        //このクラスのコンストラクタはpublicであることが必要です
        public CaoManagedProvExtension()
        {
        }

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

        protected override object FinalExecute(string bstrCommand, object vntParam)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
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
        /// Reads CaoManagedProvController.systemVariableMap directly, so a controller must already
        /// have been constructed; before that the map is null and the loop throws.
        /// </summary>
        public override object get_VariableNames(string bstrOption)
        {
            List<string> names = new List<string>();
            foreach (SystemVariableInfo key in CaoManagedProvController.systemVariableMap.Keys)
            {
                if (key.ParentObject == ParentObjectType.Extension)
                {
                    names.Add(key.Name);
                }
            }

            return names.ToArray();
        }

        /// <summary>
        /// Name and option are ignored here; the new variable works out its parent type itself
        /// through GetObjectType.
        /// </summary>
        protected override CaoManagedProvVariableBase CreateVariable(string name, string option)
        {
            return new CaoManagedProvVariable();
        }
    }
}
