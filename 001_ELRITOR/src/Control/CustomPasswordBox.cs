using System.Windows.Controls;

namespace ELRITOR.Control
{
    /// <summary>
    /// Password field of the login window; its keys bubble up to the window's handlers.
    /// </summary>
    public class CustomPasswordBox : UserControl
    {
        private readonly PasswordBox passwordBox = new PasswordBox();

        public CustomPasswordBox()
        {
            Content = passwordBox;
        }

        public string GetPass()
        {
            return passwordBox.Password;
        }

        public void FocusPasswordInput()
        {
            passwordBox.Focus();
        }
    }
}
