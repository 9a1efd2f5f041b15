/*
 * File object handed out by the controller's CreateFile and by its own CreateFile for child files.
 * FinalInitialize raises NotImplementedException, as do the file operations, the date, size, path
 * and type properties, and Value, so callers receive that exception from them. Only
 * get_VariableNames and the two factories return results: the first filters the controller's
 * static system variable map for the File parent, and the factories return new objects without
 * reading name or option.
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
    public class CaoManagedProvFile : CaoManagedProvFileBase
    {
        /// <summary>
        /// The public parameterless constructor lets both CreateFile methods build instances with
        /// new.
        /// </summary>
        public CaoManagedProvFile()
        {
        }

        protected override void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// No resources are held, so both dispose hooks are empty.
        /// </summary>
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

        /// <summary>
        /// Copy and Move take a target name and option but raise NotImplementedException without
        /// reading either.
        /// </summary>
        public override void Copy(string bstrName, string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override object DateCreated
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override object DateLastAccessed
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override object DateLastModified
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

        public override void Move(string bstrName, string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override string Path
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override string Run(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override int Size
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override string Type
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override object Value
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
        /// Listing child file names raises NotImplementedException, even though CreateFile below
        /// still builds a child object on request.
        /// </summary>
        public override object get_FileNames(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Filters by ParentObjectType.File; the controller constructor registers no entry of that
        /// kind, so the result is an empty string array, not null.
        /// </summary>
        public override object get_VariableNames(string bstrOption)
        {
            List<string> names = new List<string>();
            foreach (SystemVariableInfo key in CaoManagedProvController.systemVariableMap.Keys)
            {
                if (key.ParentObject == ParentObjectType.File)
                {
                    names.Add(key.Name);
                }
            }
            return names.ToArray();
        }

        /// <summary>
        /// Name and option are ignored; each child is a new, separate CaoManagedProvFile with no
        /// link back to this one.
        /// </summary>
        protected override CaoManagedProvFileBase CreateFile(string name, string option)
        {
            return new CaoManagedProvFile();
        }

        protected override CaoManagedProvVariableBase CreateVariable(string name, string option)
        {
            return new CaoManagedProvVariable();
        }
    }

}
