using System;
using System.Linq;

namespace PritaVo.Core;

/// <summary>
/// Asks the Security Center, through WMI, whether a firewall product other than Windows' own is on.
/// </summary>
public class FirewallDetector
{
    // Bits 8 to 15 of productState hold the product's state; 0x10 there means it is on.
    private const uint EnabledStateBit = 0x1000;

    private readonly ManagementClient _managementClient;

    public FirewallDetector(ManagementClient managementClient)
    {
        _managementClient = managementClient;
    }

    public bool HasEnabledThirdPartyFirewall()
    {
        return _managementClient.Query(@"root\SecurityCenter2", "SELECT * FROM FirewallProduct")
            .Any(product => (Convert.ToUInt32(product["productState"]) & EnabledStateBit) != 0);
    }
}
