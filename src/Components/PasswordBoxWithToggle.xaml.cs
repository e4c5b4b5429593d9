/*
 * Password entry that switches between a masked PasswordBox and a plain PasswordTextBox, with only
 * one of them visible at a time. Clicking the toggle copies the current text into the field about
 * to appear, swaps their visibility and the icon text, then focuses that field. Whichever field is
 * edited writes its text into the Password property, and key presses from either field are raised
 * again as PasswordKeyDown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace KioskApp.Components
{
    public partial class PasswordBoxWithToggle : UserControl
    {
        private bool isPasswordVisible = false;

        // Dependency property pour le mot de passe
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(PasswordBoxWithToggle),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        // Dependency property pour le placeholder
        public static readonly DependencyProperty PlaceholderProperty =
            DependencyProperty.Register("Placeholder", typeof(string), typeof(PasswordBoxWithToggle),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Two-way by default, so a binding on Password receives each value written by the change
        /// handlers without needing Mode=TwoWay.
        /// </summary>
        public string Password
        {
            get => (string)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public event KeyEventHandler? PasswordKeyDown;

        public PasswordBoxWithToggle()
        {
            InitializeComponent();
            
            // Écouter les événements KeyDown sur les deux champs
            PasswordBox.KeyDown += (s, e) => PasswordKeyDown?.Invoke(this, e);
            // Both fields forward to the same event with this control as sender, so a listener
            // sees one source whichever field is showing.
            PasswordTextBox.KeyDown += (s, e) => PasswordKeyDown?.Invoke(this, e);
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (isPasswordVisible)
            {
                // Cacher le mot de passe : synchroniser le contenu
                PasswordBox.Password = PasswordTextBox.Text;
                PasswordBox.Visibility = Visibility.Visible;
                PasswordTextBox.Visibility = Visibility.Collapsed;
                EyeIcon.Text = "👁";
            }
            else
            {
                // Montrer le mot de passe : synchroniser le contenu
                PasswordTextBox.Text = PasswordBox.Password;
                PasswordTextBox.Visibility = Visibility.Visible;
                PasswordBox.Visibility = Visibility.Collapsed;
                EyeIcon.Text = "👁\u200D🗨";
            }
            // Flipped only after the copy and swap, so the branch above used the old state and the
            // focus choice below uses the new one.
            isPasswordVisible = !isPasswordVisible;
            
            // Focus sur le champ actif
            if (isPasswordVisible)
                PasswordTextBox.Focus();
            else
                PasswordBox.Focus();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            Password = PasswordBox.Password;
        }

        private void PasswordTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Password = PasswordTextBox.Text;
        }
    }
}
