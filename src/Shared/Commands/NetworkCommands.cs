/*
 * Builds and reads the lines for the unit's network settings: the IP address query, network
 * configuration get and set (DHCP, or static IP, gateway and DNS), and password get and set. Get
 * commands keep the answered fields as text and leave them null until an answer arrives. Set
 * commands write whatever their constructors were given into the line without checking it.
 */
namespace SELROVIA.Shared.Commands
{
    public class GetIPCommand : GetCommand
    {
        public GetIPCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$ipaget\r\n";
        }

        private string ip = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$ipaans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            // The address is kept as unchecked text. "$ipaans," stores an empty string.
            ip = chunks[1];

            return true;
        }
        public override string Text
        {
            get
            {
                if (ip != null)
                    return string.Format("IP Address = {0}", ip);
                else
                    return "Get IP Address";
            }
        }

        public string IP
        {
            get
            {
                return ip;
            }
        }
    }
    public class GetNetworkConfigCommand : GetCommand
    {
        public GetNetworkConfigCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$ncfget\r\n";
        }

        private bool? dhcp = null;
        private string ip = null;
        private string gateway = null;
        private string dns = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$ncfans,"))
                return false;

            // "$ncfans,1" for DHCP, "$ncfans,0,ip,gateway,dns" for a static address.
            var chunks = value.Split(',');
            if (chunks.Length != 2 && chunks.Length != 5)
                return false;

            // The mode field must agree with the chunk count. "$ncfans,0" and "$ncfans,1,a,b,c"
            // pass the count check above but match neither branch, so they are rejected.
            if (chunks[1] == "1" && chunks.Length == 2)
            {
                dhcp = true;
                // A DHCP answer clears the static fields so that an earlier static answer does not
                // linger in IP, Gateway and DNS.
                ip = null;
                gateway = null;
                dns = null;
                return true;
            }

            if (chunks[1] == "0" && chunks.Length == 5)
            {
                dhcp = false;
                ip = chunks[2];
                gateway = chunks[3];
                dns = chunks[4];
                return true;
            }

            // Any other mode value, such as "2", ends here and leaves every field as it was.
            return false;
        }
        public override string Text
        {
            get
            {
                if (!dhcp.HasValue)
                    return "Get Network Configuration";
                else if (dhcp.Value)
                    return "Network Configuration = DHCP";
                else
                    return string.Format("Network Configuration = Static, IP = {0}, Gateway = {1}, DNS = {2}", ip, gateway, dns);
            }
        }

        public bool IsDHCP
        {
            get
            {
                // False before any answer, which looks the same as a static answer. Text tells the
                // two apart.
                return dhcp.GetValueOrDefault();
            }
        }

        public string IP
        {
            get
            {
                return ip;
            }
        }

        public string Gateway
        {
            get
            {
                return gateway;
            }
        }

        public string DNS
        {
            get
            {
                return dns;
            }
        }
    }
    public class GetPasswordCommand : GetCommand
    {
        public GetPasswordCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$pwdget\r\n";
        }

        /// <summary>
        /// Kept separate from the password field because a null password means "no password". This
        /// flag distinguishes that case from "not answered yet".
        /// </summary>
        private bool? answered = null;
        private string password = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$pwdans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            // An empty field means the unit has no password.
            answered = true;
            password = chunks[1].Length == 0 ? null : chunks[1];

            return true;
        }
        public override string Text
        {
            get
            {
                // Text reports only whether protection is on and never includes the password
                // itself.
                if (answered.HasValue)
                    return string.Format("Password Protection = {0}", password != null ? "On" : "Off");
                else
                    return "Get Password";
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
        }
    }
    public class SetNetworkConfigCommand : SetCommand
    {
        private readonly bool dhcp;
        private readonly string ip;
        private readonly string gateway;
        private readonly string dns;

        /// <summary>
        /// The parameterless form selects DHCP and leaves the address fields null.
        /// </summary>
        public SetNetworkConfigCommand() : base()
        {
            dhcp = true;
        }

        public SetNetworkConfigCommand(string ip, string gateway, string dns) : base()
        {
            dhcp = false;
            this.ip = ip;
            this.gateway = gateway;
            this.dns = dns;
        }

        /// <summary>
        /// Static fields are inserted as given. string.Format writes a null as an empty field, and
        /// a value containing a comma would add fields to the line.
        /// </summary>
        public override string Serialize()
        {
            if (dhcp)
                return "$ncfset,1\r\n";
            else
                return string.Format("$ncfset,0,{0},{1},{2}\r\n", ip, gateway, dns);
        }

        public override string Text
        {
            get
            {
                if (dhcp)
                    return "Set Network Configuration = DHCP";
                else
                    return string.Format("Set Network Configuration = Static, IP = {0}, Gateway = {1}, DNS = {2}", ip, gateway, dns);
            }
        }
    }
    public class SetPasswordCommand : SetCommand
    {
        private readonly string password;

        public SetPasswordCommand(string password) : base()
        {
            this.password = password;
        }

        public override string Serialize()
        {
            // An empty field removes the password.
            return string.Format("$pwdset,{0}\r\n", password ?? "");
        }

        public override string Text
        {
            get
            {
                // Null and empty both read as removal, which matches the empty field that
                // Serialize sends in either case.
                if (string.IsNullOrEmpty(password))
                    return "Remove Password";
                else
                    return "Set Password";
            }
        }
    }
}
