/*
 * Holds the name and health text of one physical disk.
 */
namespace VELNENEX.WinWizard.Services
{
    public sealed class PhysicalDiskHealth
    {
        public string Name { get; set; }
        public string Health { get; set; }
    }
}
