using System.Net;
using System.Security;
using System.Windows;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// A labelled password box whose Password is a SecureString, two-way by default.
    /// </summary>
    public partial class PasswordField : FieldControl
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register(nameof(Password),
                typeof(SecureString),
                typeof(PasswordField),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        private bool _isUpdating;

        public PasswordField()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
        }

        public SecureString Password
        {
            get { return (SecureString)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>
        /// Puts the keyboard focus in the password box.
        /// </summary>
        public new bool Focus()
        {
            return PART_PasswordBox.Focus();
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A value the box itself produced is already shown; only a value set from outside
            // refills the box, and null clears it. Refilling does not write back to Password.
            if (d is PasswordField field && !field._isUpdating)
            {
                field._isUpdating = true;
                try
                {
                    field.PART_PasswordBox.Password = e.NewValue is SecureString value
                        ? new NetworkCredential(string.Empty, value).Password
                        : string.Empty;
                }
                finally
                {
                    field._isUpdating = false;
                }
            }
        }

        private void PART_PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (_isUpdating)
            {
                return;
            }

            _isUpdating = true;
            try
            {
                // SecurePassword is a fresh copy, so the bound value never shares the box's own.
                Password = PART_PasswordBox.SecurePassword;
            }
            finally
            {
                _isUpdating = false;
            }
        }
    }
}
