// Stand-in for Windows' WMI (System.Management), which Mono does not implement. Only the members the
// form calls: a query on Win32_SerialPort answers one object per serial port this machine has (as
// Mono's SerialPort.GetPortNames lists them); every other class answers none.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectSearcher(string scope, string queryString)
        {
            // The scope is ignored here; WMI runs the query in that namespace.
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> objects = new List<ManagementObject>();
            Match match = Regex.Match(query, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);
            if (match.Success && string.Equals(match.Groups[1].Value, "Win32_SerialPort", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string port in SerialPort.GetPortNames())
                {
                    ManagementObject serialPort = new ManagementObject();
                    serialPort.properties["DEVICEID"] = port;
                    // These three values are fixed for every port here; WMI reports each port's
                    // own.
                    serialPort.properties["DESCRIPTION"] = "Serial Port";
                    serialPort.properties["MAXBAUDRATE"] = 115200u;
                    serialPort.properties["STATUS"] = "OK";
                    objects.Add(serialPort);
                }
            }
            return new ManagementObjectCollection(objects);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get
            {
                object value;
                // An unknown property gives null here; WMI throws ManagementException.
                return properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }
}
