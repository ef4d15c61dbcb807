/*
 * Plain record of one antivirus product's name, enabled flag and up-to-date flag.
 */
namespace VELNENEX.WinWizard.Services
{
    public sealed class AntivirusProduct
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool UpToDate { get; set; }
    }
}
