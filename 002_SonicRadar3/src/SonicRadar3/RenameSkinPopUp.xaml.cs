/*
 * Dialog that renames a skin. It is given every skin and the skin to rename, and it fills the name
 * box with that skin's current name. Each text change raises PropertyChanged for
 * IsNameTextBoxValid, so anything bound to it re-reads it. OK writes the name back only when it is
 * valid. Losing focus restores the box's text and closes without renaming.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SonicRadar3
{
    /// <summary>
    /// Interaction logic for RenameSkinPopUp.xaml
    /// </summary>
    public partial class RenameSkinPopUp : SonicStudio3.AutoCloseDialog, INotifyPropertyChanged
    {
        public RenameSkinPopUp()
        {
            InitializeComponent();
        }

        public RenameSkinPopUp(UIElement owner, IEnumerable<SkinInfo> skinList, SkinInfo currentSkin)
            : base(owner)
        {
            // The properties are set before InitializeComponent, so XAML bindings find them on
            // first load.
            CurrentSkin = currentSkin;
            SkinList = skinList;

            InitializeComponent();

            // Needs the named controls that InitializeComponent creates, and currentSkin must not
            // be null.
            NameTextBox.Text = currentSkin.Name;
        }

        public SkinInfo CurrentSkin
        {
            get { return (SkinInfo)GetValue(CurrentSkinProperty); }
            set { SetValue(CurrentSkinProperty, value); }
        }

        public IEnumerable<SkinInfo> SkinList
        {
            get { return (IEnumerable<SkinInfo>)GetValue(SkinListProperty); }
            set { SetValue(SkinListProperty, value); }
        }

        /// <summary>
        /// Besides returning validity, the getter shows or hides the three error labels. A name is
        /// valid when it has 1 to 20 characters and no other skin in the list has exactly that
        /// name. For a 21-character name the max-size label shows and the result is false.
        /// </summary>
        public bool IsNameTextBoxValid
        {
            get
            {
                if (NameTextBox.Text.Length > 0)
                    ErrorEmptyNameLabel.Visibility = System.Windows.Visibility.Collapsed;
                else
                    ErrorEmptyNameLabel.Visibility = System.Windows.Visibility.Visible;

                foreach (SkinInfo s in SkinList)
                {
                    if (s != CurrentSkin)
                    {
                        if (s.Name == NameTextBox.Text)
                        {
                            ErrorNameAlreadyExistsLabel.Visibility = System.Windows.Visibility.Visible;
                            // Returns before the length check, so the max-size label keeps
                            // whatever it showed last.
                            return false;
                        }
                    }
                }

                ErrorNameAlreadyExistsLabel.Visibility = System.Windows.Visibility.Collapsed;


                ErrorMaxSizeLabel.Visibility = (NameTextBox.Text.Length > 20) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;


                return (NameTextBox.Text.Length > 0 && NameTextBox.Text.Length <= 20);

            }
        }

        public static readonly DependencyProperty CurrentSkinProperty = DependencyProperty.Register(
            "CurrentSkin",
            typeof(SkinInfo),
            typeof(RenameSkinPopUp));

        public static readonly DependencyProperty SkinListProperty = DependencyProperty.Register(
            "SkinList",
            typeof(IEnumerable<SkinInfo>),
            typeof(RenameSkinPopUp));

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // An invalid name leaves the skin unchanged, but the dialog still closes.
            if (IsNameTextBoxValid)
                CurrentSkin.Name = NameTextBox.Text;
            this.Close();
        }

        private void RenameSkinOverlayBorder_LostFocus(object sender, RoutedEventArgs e)
        {
            // Puts the skin's stored name back in the box before closing, dropping any edit.
            NameTextBox.Text = CurrentSkin.Name;
            this.Close();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The getter re-checks the text and updates the error labels.
            OnPropertyChanged("IsNameTextBoxValid");
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
        #endregion

        private void PopupCloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
