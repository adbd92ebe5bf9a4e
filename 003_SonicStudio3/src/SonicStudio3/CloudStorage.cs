using System;
using System.ComponentModel;
using System.IO;
using AsusWebStorage;

namespace SonicStudio3
{
    /// <summary>
    /// The signed-in cloud storage that keeps the snapshots: sign-in, and upload, browse and
    /// delete of snapshot files. Its answers come on other threads than the UI thread.
    /// </summary>
    public class CloudStorage : INotifyPropertyChanged
    {
        public class UploadInternalData
        {
            public RogA roga;
        }

        private readonly Client _client = new Client(Path.Combine(App.AppDataFolderPath, "WebStorage"));
        private bool _isConnected = false;
        private int _loginCount = 0;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ConnectionLost;

        public AutoSaveEngine AutoSaveEngine { get; private set; }

        public RogAContainer RogaContainer { get; private set; }

        public bool IsConnected
        {
            get { return _isConnected; }
            private set
            {
                _isConnected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConnected"));
            }
        }

        public CloudStorage()
        {
            // The container reads the engine when it is made.
            AutoSaveEngine = new AutoSaveEngine(this);
            RogaContainer = new RogAContainer(this);
        }

        /// <summary>
        /// loginReturned is called when the service answers, unless the sign-in was cancelled or
        /// followed by another one, or refused at once (then the returned status has failed).
        /// </summary>
        public Client.RequestStatus Login(string userID, string password, Action<RequestError, string> loginReturned)
        {
            int login = ++_loginCount;
            return _client.Login(userID, password, (error, user) =>
            {
                if (login != _loginCount)
                {
                    // cancelled, or a later sign-in is under way and its answer counts
                    return;
                }
                if (error.Succeeded())
                {
                    IsConnected = true;
                }
                loginReturned(error, user);
            });
        }

        /// <summary>
        /// Drops the answer of a pending sign-in and ends the connection.
        /// </summary>
        public void CancelLogin()
        {
            _loginCount++;
            Logout();
        }

        public void Logout()
        {
            _client.Logout();
            IsConnected = false;
        }

        /// <summary>
        /// Hands every stored snapshot file to fileDownloaded, then tells browseFinished whether
        /// the browse succeeded. False when the request is refused.
        /// </summary>
        public bool BrowseRoga(Action<Stream, string> fileDownloaded, Action<bool> browseFinished)
        {
            return !_client.Browse(fileDownloaded, error => browseFinished(Answered(error))).Failed();
        }

        public void DeleteRoga(string name, Action<bool> deleteFinished)
        {
            Client.RequestStatus status = _client.Delete(name, error => deleteFinished(Answered(error)));
            if (status.Failed())
            {
                deleteFinished(Answered(status.Error));
            }
        }

        /// <summary>
        /// Stores the serialized snapshot under its name; uploaded is always called back.
        /// </summary>
        public void Upload(Stream stream, RogA roga, Action<RequestError, UploadInternalData> uploaded)
        {
            var data = new UploadInternalData() { roga = roga };
            Client.RequestStatus status = _client.Upload(roga.Name, stream, error =>
            {
                Answered(error);
                uploaded(error, data);
            });
            if (status.Failed())
            {
                Answered(status.Error);
                uploaded(status.Error, data);
            }
        }

        /// <summary>
        /// A request refused for want of a sign-in while connected means the connection is lost.
        /// </summary>
        private bool Answered(RequestError error)
        {
            if (error.Equals(RequestError.Type.NotLoggedIn) && IsConnected)
            {
                IsConnected = false;
                ConnectionLost?.Invoke(this, EventArgs.Empty);
            }
            return error.Succeeded();
        }
    }
}
