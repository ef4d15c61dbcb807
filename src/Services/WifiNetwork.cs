/*
 * Holds one remembered Wi-Fi network's name, security type and saved password for display.
 */
namespace VELNENEX.WinWizard.Services
{
    /// <summary>
    /// A Wi-Fi network remembered by the system, optionally with the password or key it was saved with.
    /// </summary>
    public sealed class WifiNetwork
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public string Security { get; set; }

        /// <summary>
        /// True for a network that asks for no password: "open" authentication and no key captured.
        /// </summary>
        public bool IsOpen { get { return string.IsNullOrEmpty(Password) && string.Equals(Security, "open", System.StringComparison.OrdinalIgnoreCase); } }

        public string PasswordText { get; set; }
    }
}
