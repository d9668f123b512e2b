/*
 * A failed-call event that wraps a full call log record plus a free-text description. It writes a
 * CallFailedEvent element holding the nested CallRecord element and a Description element. It
 * reads them back through the wrapped record's own reader, so the call fields keep that class's
 * XML layout. Display text formats the call details through localized resources.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;


namespace TorririxConfigurationLib.Logging.EventLogs
{
    public class TorririxEventLogCallFailedEvent : TorririxEventLogBaseRecord
    {
        public TorririxConfigurationLib.Logging.CallLogs.TorririxCallLogCallRecord CallLogRecord = new TorririxConfigurationLib.Logging.CallLogs.TorririxCallLogCallRecord();
        public string Description = string.Empty;

        /// <summary>
        /// This property forwards to the wrapped call log record, so both always hold the same
        /// TorririxCallRecord.
        /// </summary>
        public  TorririxCallRecord Record
        {
            get { return  CallLogRecord.Record; }
            set { CallLogRecord.Record = value; }
        }

        public override XElement GetChildXmlElement()
        {
            return new XElement("CallFailedEvent",
                CallLogRecord.GetChildXmlElement(), 
                new XElement("Description", Description));
        }

        public override void FromChildXmlElement(XElement element)
        {
            // base
            base.FromChildXmlElement(element);

            // A new wrapper is made before reading, so without a CallRecord child the record keeps
            // the values a new TorririxCallLogCallRecord gives it.
            CallLogRecord = new CallLogs.TorririxCallLogCallRecord();
            var calls = element.Elements("CallRecord");
            if (calls.Any())
            {
                // Only the first CallRecord child is used; any others are ignored.
                CallLogRecord.FromChildXmlElement (calls.First ());
            }
            // The string cast gives null for a missing element, which ?? turns into an empty
            // string.
            Description = (string)element.Element("Description") ?? string.Empty;
        }

        public override string DisplayEventType
        {
            get 
            {
                return Translator.Lang.GetString("@TorririxEventLogCallFailedEvent.DisplayEventType"); 
            }
        }

        public override string DisplayDetails
        {
            get
            {
                // Duration is parsed as an XML duration, so "PT1.5S" gives 1500 milliseconds.
                return String.Format(Translator.Lang.GetString("@TorririxEventLogCallFailedEvent.DisplayDetails"),
                    Record.CallId, Record.CallType.Description(), Record.Line, Record.SourceId, Record.TargetId,
                    Record.Dialed, Record.OverDialed, XmlConvert.ToTimeSpan(Record.Duration).TotalMilliseconds, 
                    Record.ShutdownReason.Description());
            }
        }
    }
}
