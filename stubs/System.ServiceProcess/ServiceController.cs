// Stand-in for System.ServiceProcess.ServiceController (Windows service control).
// Service states come from the <services> section of the machine file named by STANDIN_MACHINE
// (<service name="..." state="Running|Stopped" />); Stop writes the new state back to that file.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1, Running = 4
    }

    public class ServiceController
    {
        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; private set; }

        /// <summary>The state the machine file holds; a service it lacks is not installed.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                // Status is read afresh on every get. The library caches it until Refresh is
                // called.
                XElement service = Find(Load(), ServiceName);
                if (service == null)
                    throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), (string)service.Attribute("state"), true);
            }
        }

        public static ServiceController[] GetServices()
        {
            return Services(Load()).Select(s => new ServiceController((string)s.Attribute("name"))).ToArray();
        }

        public void Stop()
        {
            XDocument machine = Load();
            XElement service = Find(machine, ServiceName);
            if (service == null)
                throw new InvalidOperationException("Cannot open " + ServiceName + " service on computer '.'.");
            service.SetAttributeValue("state", ServiceControllerStatus.Stopped.ToString());
            machine.Save(Environment.GetEnvironmentVariable("STANDIN_MACHINE"));
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                // This throws System.TimeoutException. The library throws
                // System.ServiceProcess.TimeoutException instead.
                if (DateTime.UtcNow >= end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }

        static XDocument Load()
        {
            return XDocument.Load(Environment.GetEnvironmentVariable("STANDIN_MACHINE"));
        }

        static IEnumerable<XElement> Services(XDocument machine)
        {
            return machine.Root.Elements("services").Elements("service");
        }

        static XElement Find(XDocument machine, string name)
        {
            return Services(machine).FirstOrDefault(s => string.Equals((string)s.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
