// Stand-in for the MARS platform's event and logging services: events are kept as plain log
// lines on standard error. Only the members that the ValdaTro plug-in uses.
using System;
using System.Collections.Generic;
using Obvifen.MMS.Entities.Enums;
using Obvifen.MMS.Entities.Performance;
using Obvifen.MMS.Entities.Performance.Interfaces;

namespace Obvifen.MMS.Entities.Enums
{
    public enum Severity
    {
        Low,
        Critical
    }

    public enum PhoneType
    {
        HOME
    }
}

namespace Obvifen.MMS.Entities.Performance
{
    public enum Mode
    {
        Online,
        BatchEnd,
        BatchError
    }

    public class MMSEvent : IEvent
    {
        public MMSEvent ParentEvent { get; set; }
        public Guid EventID { get; set; }
        public Guid TransactionID { get; set; }
        public int ServiceID { get; set; }
        public string ClientName { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public Mode Mode { get; set; }
    }
}

namespace Obvifen.MMS.Entities.Performance.Interfaces
{
    public interface IEvent
    {
        MMSEvent ParentEvent { get; set; }
        Guid EventID { get; set; }
        Guid TransactionID { get; set; }
        int ServiceID { get; set; }
        string ClientName { get; set; }
        DateTime StartDateTime { get; set; }
        DateTime EndDateTime { get; set; }
        Mode Mode { get; set; }
    }
}

namespace MarsFramework.Helpers
{
    public static class EventServiceHelper
    {
        private static readonly Dictionary<string, int> serviceIds = new Dictionary<string, int>();

        public static void MakeLogEntry(string message, IEvent iEvent, Exception exception, string source, Severity severity)
        {
            Write(severity, source, iEvent, message + ": " + exception);
        }

        public static void MakeLogEntry(string message, IEvent iEvent, string source, object data, Severity severity)
        {
            Write(severity, source, iEvent, message + ": " + data);
        }

        public static void CreateEvent(MMSEvent mmsEvent)
        {
            Write(Severity.Low, "event", mmsEvent, string.Format("service {0} {1} {2:O} - {3:O}",
                mmsEvent.ServiceID, mmsEvent.Mode, mmsEvent.StartDateTime, mmsEvent.EndDateTime));
        }

        /// <summary>
        /// Gives each service code its own id, the same one every time it is asked for.
        /// </summary>
        public static int GetServiceIdFromServiceCode(string serviceCode)
        {
            lock (serviceIds)
            {
                int id;
                if (!serviceIds.TryGetValue(serviceCode, out id))
                {
                    id = serviceIds.Count + 1;
                    serviceIds.Add(serviceCode, id);
                }
                return id;
            }
        }

        private static void Write(Severity severity, string source, IEvent iEvent, string text)
        {
            Console.Error.WriteLine("{0:O} {1} {2} {3} {4}", DateTime.Now, severity, source,
                iEvent != null ? iEvent.EventID.ToString() : "-", text);
        }
    }
}
