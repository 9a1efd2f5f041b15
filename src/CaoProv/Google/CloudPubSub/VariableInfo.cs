/*
 * Key types for the controller's static system and user variable maps. Each pairs a parent object
 * type with a name. Equals, GetHashCode and CompareTo all use the upper-cased name, so lookups
 * ignore case: (Controller, "@version") matches the registered (Controller, "@VERSION"). The two
 * classes behave the same but are separate types, so the two maps stay apart.
 */
using System;
using System.Runtime.InteropServices;

namespace CaoProv.Google.CloudPubSub
{
    [ComVisible(false)]
    public class SystemVariableInfo : IComparable<SystemVariableInfo>
    {
        private readonly string _name;
        private readonly ParentObjectType _parentObject;

        public SystemVariableInfo(ParentObjectType parent, string name)
        {
            this._parentObject = parent;
            this._name = name;
        }

        public ParentObjectType ParentObject
        {
            get
            {
                return _parentObject;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// A null or other-typed argument gives false; Name must not be null on either side, since
        /// ToUpper is called on both.
        /// </summary>
        public override bool Equals(object obj)
        {
            SystemVariableInfo info = obj as SystemVariableInfo;
            if (info == null)
            {
                return false;
            }
            return (((this.ParentObject == info.ParentObject) && (this.Name.ToUpper() == info.Name.ToUpper())));
        }

        public override int GetHashCode()
        {
            // Hashes the same upper-cased text that Equals compares, joined with a tab, for
            // example "Controller\t@VERSION", so equal keys always hash alike.
            return string.Format("{0}\t{1}", this.ParentObject, this.Name.ToUpper()).GetHashCode();
        }

        public int CompareTo(SystemVariableInfo other)
        {
            // Orders by the enum's underlying value first, then by upper-cased name using
            // culture-sensitive string comparison.
            int result = this.ParentObject.CompareTo(other.ParentObject);
            if (result == 0)
            {
                result = this.Name.ToUpper().CompareTo(other.Name.ToUpper());
            }

            return result;
        }

    }

    /// <summary>
    /// Same rules as SystemVariableInfo; because Equals casts to this type, a user key never equals
    /// a system key, even with the same parent and name.
    /// </summary>
    [ComVisible(false)]
    public class UserVariableInfo : IComparable<UserVariableInfo>
    {
        private readonly string _name;
        private readonly ParentObjectType _parentObject;

        public UserVariableInfo(ParentObjectType parent, string name)
        {
            this._parentObject = parent;
            this._name = name;
        }

        public ParentObjectType ParentObject
        {
            get
            {
                return _parentObject;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public override bool Equals(object obj)
        {
            UserVariableInfo info = obj as UserVariableInfo;
            if (info == null)
            {
                return false;
            }
            return (((this.ParentObject == info.ParentObject) && (this.Name.ToUpper() == info.Name.ToUpper())));
        }

        public override int GetHashCode()
        {
            // Keeps hashing in step with Equals, so "topic" and "TOPIC" under the same parent land
            // in the same bucket.
            return string.Format("{0}\t{1}", this.ParentObject, this.Name.ToUpper()).GetHashCode();
        }

        public int CompareTo(UserVariableInfo other)
        {
            int result = this.ParentObject.CompareTo(other.ParentObject);
            if (result == 0)
            {
                result = this.Name.ToUpper().CompareTo(other.Name.ToUpper());
            }

            return result;
        }
    }
}
