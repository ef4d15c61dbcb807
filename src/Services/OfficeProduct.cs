/*
 * One Office Click-to-Run product on the download page: its family and edition name, the product
 * id the installer URL takes, an optional note, and whether its support has ended.
 */
namespace VELNENEX.WinWizard.Services
{
    public sealed class OfficeProduct
    {
        public string Family { get; }
        public string Name { get; }
        public string ProductId { get; }
        /// <summary>Null for the perpetual editions that need no note.</summary>
        public string Note { get; }
        /// <summary>True when the product no longer receives security updates.</summary>
        public bool Retired { get; }

        public OfficeProduct(string family, string name, string productId, string note, bool retired)
        {
            Family = family; Name = name; ProductId = productId; Note = note; Retired = retired;
        }
    }
}
