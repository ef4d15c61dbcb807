/*
 * CheckItem is an immutable row of name, value, state and optional note, and StateText turns its
 * CheckState into the upper-case label the row shows.
 */
namespace VELNENEX.WinWizard.Models
{
    public sealed class CheckItem
    {
        public CheckItem(string name, string value, CheckState state, string note = null)
        {
            Name = name; Value = value; State = state; Note = note;
        }
        public string Name { get; }
        public string Value { get; }
        public CheckState State { get; }
        public string Note { get; }
        /// <summary>
        /// Info and any value outside the enum fall to the default branch and read as INFO.
        /// </summary>
        public string StateText
        {
            get
            {
                switch (State)
                {
                    case CheckState.Ok: return "OK";
                    case CheckState.Warning: return "WARNING";
                    case CheckState.Fail: return "ACTION NEEDED";
                    case CheckState.Unknown: return "NOT CHECKED";
                    default: return "INFO";
                }
            }
        }
    }

    /// <summary>
    /// Ok is the zero value, so an uninitialised CheckState reads as OK.
    /// </summary>
    public enum CheckState { Ok, Warning, Fail, Unknown, Info }
}
