// Stand-in for WMI, which this machine lacks. It answers only the Security Center's firewall-product
// query, with the products named in PRITAVO_FIREWALL_PRODUCTS ("name=productState;..."), none when unset.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PritaVo.Core
{
    public class ManagementClient
    {
        /// <summary>
        /// Runs a WQL query in a WMI namespace and returns one property bag per object found.
        /// </summary>
        public IEnumerable<IDictionary<string, object>> Query(string scope, string query)
        {
            var results = new List<IDictionary<string, object>>();
            if (scope != @"root\SecurityCenter2" || query.IndexOf("FirewallProduct", StringComparison.OrdinalIgnoreCase) < 0)
                return results;
            var products = Environment.GetEnvironmentVariable("PRITAVO_FIREWALL_PRODUCTS") ?? "";
            foreach (var product in products.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = product.Split('=');
                results.Add(new Dictionary<string, object>
                {
                    { "displayName", parts[0] },
                    { "productState", uint.Parse(parts[1], CultureInfo.InvariantCulture) },
                });
            }
            return results;
        }
    }
}
