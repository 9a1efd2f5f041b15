/*
 * Event message that the controller builds from a message model and raises through FireOnMessage.
 * The shorter constructors chain to the six-argument one, filling missing fields with the current
 * local time and empty strings. The overridden properties return the stored fields unchanged.
 * SetValue and DebugSet are the only members that change a message after construction, and both
 * restamp the time.
 */
using ORiN2.ManagedCaoProvBase;
using System;
using System.Runtime.InteropServices;

namespace CaoProv.Google.CloudPubSub
{
    [Serializable]
    [ComVisible(true)]
    [Guid("4969df62-1e19-4d49-bce5-7b3dd1f59bb0")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CaoManagedProvMessage : CaoManagedProvMessageBase
    {
        private int _number;
        private object _value;
        private DateTime _datetime;
        private String _description;
        private String _source;
        private String _destination;

        /// <summary>
        /// Example: new CaoManagedProvMessage(5, "x") gets DateTime.Now as its time and empty
        /// description, source and destination.
        /// </summary>
        public CaoManagedProvMessage(int number, object value)
            : this(number, value, System.DateTime.Now, String.Empty, String.Empty, String.Empty)
        {
        }

        public CaoManagedProvMessage(int number, object value, DateTime datetime)
            : this(number, value, datetime, String.Empty, String.Empty, String.Empty)
        {
        }

        public CaoManagedProvMessage(int number, object value, DateTime datetime, String description)
            : this(number, value, datetime, description, String.Empty, String.Empty)
        {
        }

        public CaoManagedProvMessage(int number, object value, DateTime datetime, String description, String source)
            : this(number, value, datetime, description, source, String.Empty)
        {
        }

        public CaoManagedProvMessage(int number, object value, DateTime datetime, String description, String source, String destination)
        {
            _number = number;
            _value = value;
            _datetime = datetime;
            _description = description;
            _source = source;
            _destination = destination;
        }

        protected override void DisposeManagedObjects()
        {

        }

        protected override void DisposeUnmanagedObjects()
        {

        }

        /// <summary>
        /// Clear leaves every field as it is.
        /// </summary>
        public override void Clear()
        {
        }

        public void SetValue(string message)
        {
            _datetime = System.DateTime.Now;
            _value = message;
        }

        /// <summary>
        /// Writes the same string into both Description and Value and stamps the current time.
        /// </summary>
        public void DebugSet(string value)
        {
            _datetime = System.DateTime.Now;
            _description = value;
            _value = value;
        }

        /// <summary>
        /// Replying raises NotImplementedException, so a message carries data one way only.
        /// </summary>
        public override void Reply(object vntData)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// The base signature types it as object, so the stored DateTime is boxed on each read.
        /// </summary>
        public override object DateTime
        {
            get { return _datetime; }
        }

        public override string Description
        {
            get { return _description; }
        }

        public override string Destination
        {
            get { return _destination; }
        }

        public override int Number
        {
            get { return _number; }
        }

        public override string Source
        {
            get { return _source; }
        }

        public override object Value
        {
            get { return _value; }
        }
    }
}
