/*
 * Code-behind for the login form. A login goes through the App's shared CloudStorage. The result
 * arrives either at once as a failed RequestStatus or later through the Login_Returned callback.
 * Both paths end in LoginFailed or LoginSucceeded, which set three flags so that at most one error
 * message is visible. Each flag raises PropertyChanged for the XAML bindings. While the control is
 * loaded, it also listens for CloudStorage.ConnectionLost and then shows the connection error.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using AsusWebStorage;


namespace SonicStudio3
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the three message flags. LoginFailed and ConnectionLost set exactly
        /// one to true; LoginSucceeded clears all three.
        /// </summary>
        private bool _isAuthErrorMessageVisible = false;
        private bool _isConnectionErrorMessageVisible = false;
        private bool _isUnexpectedErrorMessageVisible = false;

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Resolved through the App on each access, which is the same instance used by ConnectToAWS
        /// and the Loaded/Unloaded handlers.
        /// </summary>
        public CloudStorage cloudStorage
        {
            get
            {
                return (Application.Current as App).CloudStorage;
            }
        }

        public bool IsAuthErrorMessageVisible
        {
            get
            {
                return _isAuthErrorMessageVisible;
            }
            private set
            {
                _isAuthErrorMessageVisible = value;
                NotifyPropertyChanged("IsAuthErrorMessageVisible");
            }
        }
        public bool IsConnectionErrorMessageVisible
        {
            get
            {
                return _isConnectionErrorMessageVisible;
            }
            private set
            {
                _isConnectionErrorMessageVisible = value;
                NotifyPropertyChanged("IsConnectionErrorMessageVisible");
            }
        }
        public bool IsUnexpectedErrorMessageVisible
        {
            get
            {
                return _isUnexpectedErrorMessageVisible;
            }
            private set
            {
                _isUnexpectedErrorMessageVisible = value;
                NotifyPropertyChanged("IsUnexpectedErrorMessageVisible");
            }
        }

        public Login()
        {
            InitializeComponent();
        }

        // Event Handling

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).CloudStorage.ConnectionLost += CloudStorage_ConnectionLost;
        }

        /// <summary>
        /// Unsubscribing on unload stops the shared CloudStorage from holding this control and
        /// updating its flags while it is not shown.
        /// </summary>
        private void this_Unloaded(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).CloudStorage.ConnectionLost -= CloudStorage_ConnectionLost;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI through the shell, then marks the navigation handled
            // so the hyperlink does not navigate itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void PasswordBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the password box submits the form, as the login button does. Handled keeps
            // the key from going further.
            if (e.Key == Key.Return)
            {      
                ConnectToAWS();
                e.Handled = true;
            }
        }

        private void ButtonLogin_Click(object sender, RoutedEventArgs e)
        {
            ConnectToAWS();
        }

        private void ButtonLogout_Click(object sender, RoutedEventArgs e)
        {
            cloudStorage.Logout();
        }

        private void ConnectToAWS()
        {
            // Login returns a status at once; a success here only means the request started, and
            // the outcome comes later through Login_Returned.
            AsusWebStorage.Client.RequestStatus requestStatus = (Application.Current as App).CloudStorage.Login(TextBoxLogin.Text, PasswordBox.Password, Login_Returned);
            if (requestStatus.Failed())
            {
                LoginFailed(requestStatus.Error);
            }
        }

        private void Login_Returned(RequestError error, string userID)
        {
            if (error.Failed())
            {
                LoginFailed(error);
                return;
            }

            LoginSucceeded();
        }

        private void LoginFailed(RequestError error)
        {
            // AccountAuthenticationFailed shows the credentials message, LoginFailed shows the
            // connection message, and any other error shows the unexpected-error message.
            if (error.Equals(RequestError.Type.AccountAuthenticationFailed))
            {
                IsAuthErrorMessageVisible = true;
                IsConnectionErrorMessageVisible = false;
                IsUnexpectedErrorMessageVisible = false;
            }
            else if (error.Equals(RequestError.Type.LoginFailed))
            {
                IsAuthErrorMessageVisible = false;
                IsConnectionErrorMessageVisible = true;
                IsUnexpectedErrorMessageVisible = false;
            }
            else
            {
                IsAuthErrorMessageVisible = false;
                IsConnectionErrorMessageVisible = false;
                IsUnexpectedErrorMessageVisible = true;
            }
        }

        /// <summary>
        /// Clearing all three hides any message left over from an earlier failed attempt.
        /// </summary>
        private void LoginSucceeded()
        {
            IsAuthErrorMessageVisible = false;
            IsConnectionErrorMessageVisible = false;
            IsUnexpectedErrorMessageVisible = false;
        }

        /// <summary>
        /// A dropped connection reuses the connection-error message and hides the other two.
        /// </summary>
        private void CloudStorage_ConnectionLost(object sender, EventArgs e)
        {
            IsAuthErrorMessageVisible = false;
            IsConnectionErrorMessageVisible = true;
            IsUnexpectedErrorMessageVisible = false;
        }
    }
}
