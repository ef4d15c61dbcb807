/*
 * Holds the name and error code of a device.
 */
namespace VELNENEX.WinWizard.Services
{
    /// <summary>A device with a Device Manager error.</summary>
    public sealed class ProblemDevice
    {
        public string Name { get; set; }
        public int ErrorCode { get; set; }
    }
}
