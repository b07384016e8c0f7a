using System.Windows;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// A labelled text box; Text follows every keystroke.
    /// </summary>
    public partial class TextField : FieldControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text),
                typeof(string),
                typeof(TextField),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly),
                typeof(bool),
                typeof(TextField),
                new PropertyMetadata(false));

        public TextField()
        {
            InitializeComponent();
            // The inner bindings resolve against this control; its own DataContext stays the
            // caller's.
            LayoutRoot.DataContext = this;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Puts the keyboard focus in the text box.
        /// </summary>
        public new bool Focus()
        {
            return PART_TextBox.Focus();
        }
    }
}
