// Stands in for AsusWebStorage, the sign-in cloud storage service client. The stand-in keeps the
// service in a local folder: an account is a subfolder named after the user id holding a
// ".password" file with the password, and the account's files are kept beside it. No account
// exists until such a folder is made, so by default every sign-in is refused. Requests answer on a
// thread-pool thread, as a network client does; a request refused at once returns a failed status
// and calls nothing back.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace AsusWebStorage
{
    public class RequestError
    {
        public enum Type
        {
            None,
            AccountAuthenticationFailed,
            LoginFailed,
            NotLoggedIn,
            FileNotFound,
            RequestFailed
        }

        public static readonly RequestError None = new RequestError(Type.None);

        private Type Kind { get; set; }

        public RequestError(Type kind)
        {
            Kind = kind;
        }

        public bool Failed()
        {
            return Kind != Type.None;
        }

        public bool Succeeded()
        {
            return Kind == Type.None;
        }

        public bool Equals(Type kind)
        {
            return Kind == kind;
        }
    }

    public class Client
    {
        public class RequestStatus
        {
            public RequestError Error { get; private set; }

            public RequestStatus(RequestError error)
            {
                Error = error;
            }

            public bool Failed()
            {
                return Error.Failed();
            }
        }

        private const string PasswordFileName = ".password";

        private readonly string _folderPath;
        private string _userID;

        public Client(string folderPath)
        {
            _folderPath = folderPath;
        }

        public RequestStatus Login(string userID, string password, Action<RequestError, string> loginReturned)
        {
            if (string.IsNullOrEmpty(userID) || string.IsNullOrEmpty(password)
                || userID.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || userID.StartsWith("."))
            {
                return Refused(RequestError.Type.AccountAuthenticationFailed);
            }
            return Start(() =>
            {
                if (!Directory.Exists(_folderPath))
                {
                    return RequestError.Type.LoginFailed;
                }
                string passwordFile = Path.Combine(_folderPath, userID, PasswordFileName);
                if (!File.Exists(passwordFile) || File.ReadAllText(passwordFile).Trim() != password)
                {
                    return RequestError.Type.AccountAuthenticationFailed;
                }
                _userID = userID;
                return RequestError.Type.None;
            }, error => loginReturned(error, userID));
        }

        public void Logout()
        {
            _userID = null;
        }

        /// <summary>
        /// The stream is read before this returns, so the caller may dispose it at once.
        /// </summary>
        public RequestStatus Upload(string fileName, Stream content, Action<RequestError> uploaded)
        {
            string userFolder = UserFolder;
            if (userFolder == null)
            {
                return Refused(RequestError.Type.NotLoggedIn);
            }
            var bytes = new MemoryStream();
            content.CopyTo(bytes);
            return Start(() =>
            {
                File.WriteAllBytes(Path.Combine(userFolder, ToFileName(fileName)), bytes.ToArray());
                return RequestError.Type.None;
            }, uploaded);
        }

        /// <summary>
        /// Hands each file of the account with its name to fileDownloaded, then calls finished.
        /// </summary>
        public RequestStatus Browse(Action<Stream, string> fileDownloaded, Action<RequestError> finished)
        {
            string userFolder = UserFolder;
            if (userFolder == null)
            {
                return Refused(RequestError.Type.NotLoggedIn);
            }
            return Start(() =>
            {
                foreach (var path in Directory.GetFiles(userFolder).Where(p => Path.GetFileName(p) != PasswordFileName))
                {
                    using (var stream = new MemoryStream(File.ReadAllBytes(path)))
                    {
                        fileDownloaded(stream, Uri.UnescapeDataString(Path.GetFileName(path)));
                    }
                }
                return RequestError.Type.None;
            }, finished);
        }

        public RequestStatus Delete(string fileName, Action<RequestError> deleted)
        {
            string userFolder = UserFolder;
            if (userFolder == null)
            {
                return Refused(RequestError.Type.NotLoggedIn);
            }
            return Start(() =>
            {
                string path = Path.Combine(userFolder, ToFileName(fileName));
                if (!File.Exists(path))
                {
                    return RequestError.Type.FileNotFound;
                }
                File.Delete(path);
                return RequestError.Type.None;
            }, deleted);
        }

        private string UserFolder
        {
            get
            {
                string userID = _userID;
                return userID == null ? null : Path.Combine(_folderPath, userID);
            }
        }

        // Names such as "12/13/2026 3:49:40 PM.roga" hold characters a file name can't.
        private static string ToFileName(string name)
        {
            return Uri.EscapeDataString(name);
        }

        private static RequestStatus Refused(RequestError.Type kind)
        {
            return new RequestStatus(new RequestError(kind));
        }

        private static RequestStatus Start(Func<RequestError.Type> request, Action<RequestError> answer)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                RequestError.Type kind;
                try
                {
                    kind = request();
                }
                catch (IOException)
                {
                    kind = RequestError.Type.RequestFailed;
                }
                catch (UnauthorizedAccessException)
                {
                    kind = RequestError.Type.RequestFailed;
                }
                answer(kind == RequestError.Type.None ? RequestError.None : new RequestError(kind));
            });
            return new RequestStatus(RequestError.None);
        }
    }
}
