/*
 * Plain holders for the computer's network identity: its names, domain or workgroup, the signed-in
 * user and admin state, and one entry per IPv4 address with its adapter and MAC. Primary is one of
 * the Addresses entries itself, so it can be told apart from the others by reference. The public
 * IP is filled in later by the scan, so those two members are settable.
 */
using System.Collections.Generic;

namespace VELNENEX.WinWizard.Services
{
    public sealed class NetworkAddress
    {
        public string Ip { get; set; }
        public string Adapter { get; set; }
        public string Mac { get; set; }
    }

    public sealed class NetworkIdentity
    {
        public string ComputerName { get; set; }
        public string Fqdn { get; set; }
        /// <summary>"Domain" when the PC is joined to one, otherwise "Workgroup"; Domain holds its name.</summary>
        public string JoinLabel { get; set; }
        public string Domain { get; set; }
        public string User { get; set; }
        /// <summary>Member of the local Administrators group; null when it could not be read.</summary>
        public bool? IsLocalAdmin { get; set; }
        /// <summary>This process runs elevated.</summary>
        public bool IsElevated { get; set; }
        public List<NetworkAddress> Addresses { get; set; } = new List<NetworkAddress>();
        /// <summary>The address of the adapter with the default gateway, or null without a network.</summary>
        public NetworkAddress Primary { get; set; }
        /// <summary>Null while unknown or offline; ExternalChecked tells which.</summary>
        public string ExternalIp { get; set; }
        public bool ExternalChecked { get; set; }
    }
}
