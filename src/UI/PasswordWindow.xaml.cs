/*
 * Runs a password prompt whose outcome is reported through DialogResult. It is true when
 * AppLock.Check accepts the entry, and false on Close, Escape or the final wrong try. Each failure
 * clears the field, paints its border with the Bad brush and shows the tries left, and typing
 * again restores the border.
 */
using System.Windows;
using System.Windows.Input;
using VELNENEX.WinWizard.Services;

namespace VELNENEX.WinWizard.UI;

/// <summary>
/// The one screen the program opens on when a password is set. Modal and frameless.
/// </summary>
public partial class PasswordWindow : Window
{
    /// <summary>Failed choices allowed before the lock closes the program rather than retrying.</summary>
    private const int MaxAttempts = 5;

    private int _attempts;

    public PasswordWindow()
    {
        InitializeComponent();
        FlowDirection = L.Hebrew ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
        TitleText.Text = L.T("Enter password");
        SubtitleText.Text = L.T("The program is locked");
        CancelButton.Content = L.T("Close");
        OpenButton.Content = L.T("Open");
        // Activating and focusing after load lets the user type at once, without first clicking
        // into the frameless window.
        Loaded += (_, _) => { Activate(); Password.Focus(); };
    }

    private void Open_Click(object sender, RoutedEventArgs e)
    {
        if (AppLock.Check(Password.Password))
        {
            DialogResult = true;
            return;
        }

        _attempts++;
        Password.Clear();
        Password.Focus();
        FieldBorder.BorderBrush = Palette.Bad;
        ErrorText.Visibility = Visibility.Visible;

        if (_attempts >= MaxAttempts)
        {
            DialogResult = false;
            return;
        }

        // With five allowed, three failures leave 2 and the plural message shows; four failures
        // leave 1 and the last-try message shows.
        var left = MaxAttempts - _attempts;
        ErrorText.Text = left == 1
            ? L.T("Wrong password · last try")
            : L.T("Wrong password · " + left + " tries left");
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;

    private void Password_KeyDown(object sender, KeyEventArgs e)
    {
        // Open is already the default button, so Enter needs no handler of its own.
        if (e.Key == Key.Escape) DialogResult = false;
    }

    /// <summary>
    /// Clear() after a failure raises this event with an empty password, so the length check keeps
    /// the border red until a character is typed.
    /// </summary>
    private void Password_PasswordChanged(object sender, RoutedEventArgs e)
    {
        //Reset the field's border once they start retyping.
        if (ErrorText.Visibility == Visibility.Visible && Password.Password.Length > 0)
            FieldBorder.BorderBrush = (System.Windows.Media.Brush)FindResource("Line");
    }

    private void Drag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove needs the left button held down, which this check ensures; it lets the
        // borderless window be moved by its border.
        if (e.ButtonState == MouseButtonState.Pressed) DragMove();
    }
}
