/*
 * Warning dialog whose DoNotShowAgain property is the inverse of the persisted
 * ShowApoInjectionWarningWindow setting, so every get and set reads or writes the settings file
 * directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SonicStudio3
{
    public partial class ApoInjectionWarningWindow : AutoCloseDialog
    {
        public bool DoNotShowAgain
        {
            get { return !AppSettings.ShowApoInjectionWarningWindow; }
            set { AppSettings.ShowApoInjectionWarningWindow = !value; }
        }


        public ApoInjectionWarningWindow(UIElement owner) : base(owner)
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Do not show again = " + this.DoNotShowAgain.ToString());
            Close();
        }
    }
}
