// Stand-in for Windows PowerShell's System.Management.Automation with the Exchange 2007 admin snap-in
// (Microsoft.Exchange.Management.PowerShell.Admin), which can't be had here. It holds only the members
// that ttMailboxes2007 calls, and its Get-MailboxDatabase, Get-Mailbox and Get-MailboxStatistics read
// the Exchange organization in organization.xml, copied beside this assembly by the build.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Xml.Linq;

namespace System.Management.Automation
{
    public class PSSnapInException : Exception
    {
    }

    public class PSPropertyInfo
    {
        public object Value { get; set; }
    }

    public class PSObject
    {
        /// <summary>
        /// A Dictionary here, so reading a property the object lacks throws KeyNotFoundException;
        /// PowerShell's Properties collection gives null for a missing name instead.
        /// </summary>
        public Dictionary<string, PSPropertyInfo> Properties { get; } = new Dictionary<string, PSPropertyInfo>();

        internal PSObject(params object[] namesAndValues)
        {
            for (int index = 0; index < namesAndValues.Length; index += 2)
            {
                Properties[(string)namesAndValues[index]] = new PSPropertyInfo { Value = namesAndValues[index + 1] };
            }
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public class RunspaceConfiguration
    {
        internal const string ExchangeSnapIn = "Microsoft.Exchange.Management.PowerShell.Admin";
        internal bool exchangeAdded;

        public static RunspaceConfiguration Create()
        {
            return new RunspaceConfiguration();
        }

        public void AddPSSnapIn(string name, out PSSnapInException warning)
        {
            if (!string.Equals(name, ExchangeSnapIn, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The Windows PowerShell snap-in '" + name + "' is not installed on this machine.");
            }
            warning = null;
            exchangeAdded = true;
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(RunspaceConfiguration configuration)
        {
            return new Runspace(configuration);
        }
    }

    public class Runspace
    {
        internal readonly RunspaceConfiguration configuration;
        internal bool opened;

        internal Runspace(RunspaceConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public Pipeline CreatePipeline()
        {
            return new Pipeline(this);
        }

        public void Open()
        {
            opened = true;
        }

        public void Close()
        {
            opened = false;
        }
    }

    public class Command
    {
        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal readonly string name;

        public Command(string command)
        {
            name = command;
        }

        internal string Parameter(string parameter)
        {
            object value;
            return Parameters.TryGetValue(parameter, out value) ? value.ToString() : null;
        }
    }

    public class Pipeline
    {
        public Collection<Command> Commands { get; } = new Collection<Command>();
        private readonly Runspace runspace;

        internal Pipeline(Runspace runspace)
        {
            this.runspace = runspace;
        }

        public Collection<PSObject> Invoke()
        {
            if (!runspace.opened)
            {
                throw new InvalidOperationException("The runspace is not open.");
            }
            // Runs only a one-command pipeline: Single throws for none or several, whereas
            // PowerShell pipes several commands into each other.
            Command command = Commands.Single();
            XElement organization = XElement.Load(Path.Combine(Path.GetDirectoryName(typeof(Pipeline).Assembly.Location), "organization.xml"));
            IEnumerable<PSObject> result;
            // Before the snap-in is added, and for any other name, this throws
            // InvalidOperationException; PowerShell reports an unknown command with
            // CommandNotFoundException instead.
            switch (runspace.configuration.exchangeAdded ? command.name.ToLowerInvariant() : "")
            {
                case "get-mailboxdatabase":
                    result = GetMailboxDatabase(organization, command.Parameter("Server"));
                    break;
                case "get-mailbox":
                    result = GetMailbox(organization, command.Parameter("Database"));
                    break;
                case "get-mailboxstatistics":
                    result = GetMailboxStatistics(organization, command.Parameter("Identity"));
                    break;
                default:
                    throw new InvalidOperationException("The term '" + command.name + "' is not recognized as a cmdlet, function, operable program, or script file.");
            }
            return new Collection<PSObject>(result.ToList());
        }

        private static bool Named(XElement element, string name)
        {
            return string.Equals((string)element.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase);
        }

        private static IEnumerable<PSObject> GetMailboxDatabase(XElement organization, string server)
        {
            XElement found = organization.Elements("Server").FirstOrDefault(s => Named(s, server));
            if (found == null)
            {
                throw new InvalidOperationException("The specified server '" + server + "' could not be found.");
            }
            return from database in found.Descendants("Database")
                   select new PSObject("Name", (string)database.Attribute("Name"),
                                       "StorageGroup", (string)found.Attribute("Name") + "\\" + (string)database.Parent.Attribute("Name"));
        }

        private static IEnumerable<PSObject> GetMailbox(XElement organization, string identity)
        {
            string[] parts = (identity ?? "").Split('\\');
            XElement found = parts.Length != 3 ? null :
                (from server in organization.Elements("Server")
                 from storageGroup in server.Elements("StorageGroup")
                 from database in storageGroup.Elements("Database")
                 where Named(server, parts[0]) && Named(storageGroup, parts[1]) && Named(database, parts[2])
                 select database).FirstOrDefault();
            if (found == null)
            {
                throw new InvalidOperationException("Couldn't find database \"" + identity + "\".");
            }
            return from mailbox in found.Elements("Mailbox")
                   select new PSObject("Name", (string)mailbox.Attribute("Name"),
                                       "Alias", (string)mailbox.Attribute("Alias"),
                                       "PrimarySmtpAddress", (string)mailbox.Attribute("PrimarySmtpAddress"));
        }

        private static IEnumerable<PSObject> GetMailboxStatistics(XElement organization, string identity)
        {
            XElement mailbox = organization.Descendants("Mailbox").FirstOrDefault(
                m => string.Equals((string)m.Attribute("Alias"), identity, StringComparison.OrdinalIgnoreCase));
            if (mailbox == null)
            {
                throw new InvalidOperationException("The operation couldn't be performed because object '" + identity + "' couldn't be found.");
            }
            // A mailbox that the store has not created yet (no TotalItemSize in the data) has no statistics.
            if (mailbox.Attribute("TotalItemSize") == null)
            {
                return Enumerable.Empty<PSObject>();
            }
            DateTime? lastLogon = (DateTime?)mailbox.Attribute("LastLogonTime");
            return new[] { new PSObject("LastLogonTime", lastLogon.HasValue ? (object)lastLogon.Value.ToLocalTime() : null,
                                        "ItemCount", mailbox.Descendants("Item").Count(),
                                        "TotalItemSize", (string)mailbox.Attribute("TotalItemSize") + "B") };
        }
    }
}
