/*
 * Plain data holders for the PC maker's support details: VendorInfo groups brand, family, serial
 * and support page with up to two VendorApp entries.
 */
namespace VELNENEX.WinWizard.Services
{
    public sealed class VendorApp
    {
        public string Name { get; set; }
        public string StoreId { get; set; }

        /// <summary>
        /// Both links append StoreId unchanged to a fixed prefix.
        /// </summary>
        public string StoreUri => "ms-windows-store://pdp/?ProductId=" + StoreId;
        public string WebUri => "https://apps.microsoft.com/detail/" + StoreId;
    }

    /// <summary>The PC manufacturer's details, support apps and support page.</summary>
    public sealed class VendorInfo
    {
        public string Brand { get; set; }
        public string Family { get; set; }
        public string Serial { get; set; }
        public VendorApp Primary { get; set; }
        public VendorApp Secondary { get; set; }
        public string SupportUrl { get; set; }
    }
}
