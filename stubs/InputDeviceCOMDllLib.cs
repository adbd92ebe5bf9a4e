// Stand-in for the InputDeviceCOMDllLib COM library of the audio driver: the shortcut capture
// engine. Capture watches the keyboard (user32 GetAsyncKeyState) until the keys pressed together
// are all released, then reports up to four virtual-key codes, low byte first, to the client;
// CancelCapture reports a cancel to a client still waiting. One capture runs at a time.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace InputDeviceCOMDllLib
{
    public interface ICaptureNotificationClient
    {
        void CaptureCancelled();
        void CaptureCompleted(int keycode);
    }

    public interface ICapture
    {
        void CancelCapture();
        void Capture(ICaptureNotificationClient client);
    }

    public class CaptureClass : ICapture
    {
        private static readonly object _lock = new object();
        private static ICaptureNotificationClient _client;
        private static int _session;

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        public void Capture(ICaptureNotificationClient client)
        {
            int session;
            lock (_lock)
            {
                _client = client;
                session = ++_session;
            }
            Thread thread = new Thread(() => Watch(session, client));
            thread.IsBackground = true;
            thread.Start();
        }

        public void CancelCapture()
        {
            ICaptureNotificationClient client;
            lock (_lock)
            {
                client = _client;
                _client = null;
                _session++;
            }
            if (client != null)
                client.CaptureCancelled();
        }

        private static void Watch(int session, ICaptureNotificationClient client)
        {
            List<byte> keys = new List<byte>();
            while (true)
            {
                Thread.Sleep(10);
                bool anyDown = false;
                // Mouse buttons (1-6) and the left/right copies of Shift, Ctrl and Alt (0xA0-0xA5)
                // are skipped.
                for (int vk = 0x08; vk <= 0xFE; vk++)
                {
                    if (vk >= 0xA0 && vk <= 0xA5)
                        continue;
                    if ((GetAsyncKeyState(vk) & 0x8000) == 0)
                        continue;
                    anyDown = true;
                    if (!keys.Contains((byte)vk) && keys.Count < 4)
                        keys.Add((byte)vk);
                }
                lock (_lock)
                {
                    if (session != _session)
                        return;
                    if (anyDown || keys.Count == 0)
                        continue;
                    _client = null;
                    _session++;
                }
                int keycode = 0;
                for (int i = 0; i < keys.Count; i++)
                    keycode |= keys[i] << (8 * i);
                client.CaptureCompleted(keycode);
                return;
            }
        }
    }
}
