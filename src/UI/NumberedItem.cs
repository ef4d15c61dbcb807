/*
 * Immutable pair of a number and its text, both set once in the constructor and read-only
 * afterwards, for one row of a list.
 */
namespace VELNENEX.WinWizard.UI;

/// <summary>
/// One content item with an even left-aligned number column. A bare 1./2./3. TextBlock
/// gives each row its own measure width, so the list looks ragged and inconsistent.
/// </summary>
public sealed class NumberedItem
{
    public int Number { get; }
    public string Text { get; }
    public NumberedItem(int number, string text) { Number = number; Text = text; }
}
