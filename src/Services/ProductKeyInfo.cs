/*
 * Plain holder for product key results; nothing here reads firmware or the registry, and unset
 * properties stay null.
 */
namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// Result of reading the Windows product key from the machine firmware (BIOS OEM key) and from the
    /// installed product key in the registry.
    /// </summary>
    public sealed class ProductKeyInfo
    {
        public string BiosKey { get; set; }
        public string BiosKeyEdition { get; set; }
        public string InstalledPartialKey { get; set; }
    }
}
