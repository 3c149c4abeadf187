// Stand-in for the media-creation engine, the COM server TRMCCommonEngine.1 of the target machine,
// which can't be had. It writes no disc: it keeps the entries that the program hands it, marks the
// selected ones as creating and then verifying, and posts progress and status messages to the
// program's window as the engine does. Register it with the 32-bit RegAsm.exe /codebase.
using System;
using System.Runtime.InteropServices;

namespace TRMCCommonEngineLib
{
    public interface TRMCCommonEngine
    {
        void InitTRMCEngine(string contentPath, IntPtr windowHandle);

        void IsMediaSetSupported(uint mediaSet, out bool isSupported);

        void OnCreating(bool isVerify);

        void OnTimer();

        void OnCancel(out bool isSuccess);

        /// <summary>
        /// False: keep the count entries at data. True: write them back to data with their current
        /// status.
        /// </summary>
        void SyncMediaStatus(IntPtr data, int count, bool toCaller);

        void SetMessageResultButton(int result);

        void SetMessageResultCombo(short index);
    }

    [ComVisible(true)]
    [Guid("a43d0c02-47f7-4317-8b2d-f92e13c1ae2f")]
    [ProgId("TRMCCommonEngine.1")]
    [ClassInterface(ClassInterfaceType.None)]
    public class TRMCCommonEngineClass : TRMCCommonEngine
    {
        #region Field
        private const int WM_SET_PROCESSBAR = 32782;
        private const int WM_CREATION_FINISH = 32784;
        private const int WM_CREATION_STATUS_UPDATED = 32785;
        private const int StatusNone = 0;
        private const int StatusCreating = 2;
        private const int StatusVerifying = 3;
        private const int ProgressStep = 10;

        /// <summary>
        /// The program reads the percents after the message is posted, so they stay allocated.
        /// </summary>
        private readonly IntPtr mediaPercent = Marshal.AllocHGlobal(sizeof(int));
        private readonly IntPtr totalPercent = Marshal.AllocHGlobal(sizeof(int));
        private int[] entries = new int[0];
        private IntPtr windowHandle;
        private bool isVerify;
        private bool isVerifyRound;
        private bool isRunning;
        private int progress;
        #endregion

        #region Property
        public int MessageResultButton { get; private set; }

        public short MessageResultCombo { get; private set; }
        #endregion

        #region Method
        public void InitTRMCEngine(string contentPath, IntPtr windowHandle)
        {
            this.windowHandle = windowHandle;
        }

        public void IsMediaSetSupported(uint mediaSet, out bool isSupported)
        {
            isSupported = true;
        }

        public void OnCreating(bool isVerify)
        {
            this.isVerify = isVerify;
            this.isVerifyRound = false;
            this.progress = 0;
            this.isRunning = true;
            this.SetSelectedStatus(StatusCreating);
            this.Post(WM_CREATION_STATUS_UPDATED, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// One step of the running round. A verifying round follows creation when it was asked
        /// for, so the total percent counts both rounds.
        /// </summary>
        public void OnTimer()
        {
            if (!this.isRunning)
            {
                return;
            }
            this.progress += ProgressStep;
            int rounds = this.isVerify ? 2 : 1;
            int done = this.isVerifyRound ? 100 : 0;
            Marshal.WriteInt32(this.mediaPercent, this.progress);
            Marshal.WriteInt32(this.totalPercent, (done + this.progress) / rounds);
            this.Post(WM_SET_PROCESSBAR, this.mediaPercent, this.totalPercent);
            if (this.progress < 100)
            {
                return;
            }
            if (this.isVerify && !this.isVerifyRound)
            {
                this.isVerifyRound = true;
                this.progress = 0;
                this.SetSelectedStatus(StatusVerifying);
                this.Post(WM_CREATION_STATUS_UPDATED, IntPtr.Zero, IntPtr.Zero);
                return;
            }
            this.Finish();
        }

        public void OnCancel(out bool isSuccess)
        {
            this.Finish();
            isSuccess = true;
        }

        public void SyncMediaStatus(IntPtr data, int count, bool toCaller)
        {
            if (toCaller)
            {
                for (int i = 0; i < count; i++)
                {
                    Marshal.WriteInt32(data, i * sizeof(int), i < this.entries.Length ? this.entries[i] : 0);
                }
                return;
            }
            this.entries = new int[count];
            Marshal.Copy(data, this.entries, 0, count);
        }

        public void SetMessageResultButton(int result)
        {
            this.MessageResultButton = result;
        }

        public void SetMessageResultCombo(short index)
        {
            this.MessageResultCombo = index;
        }

        private void Finish()
        {
            this.isRunning = false;
            this.SetSelectedStatus(StatusNone);
            this.Post(WM_CREATION_STATUS_UPDATED, IntPtr.Zero, IntPtr.Zero);
            this.Post(WM_CREATION_FINISH, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Sets the 4-bit status of every entry whose 4-bit selection field is 1.
        /// </summary>
        private void SetSelectedStatus(int status)
        {
            for (int i = 0; i < this.entries.Length; i++)
            {
                if (((this.entries[i] >> 4) & 0xf) == 1)
                {
                    this.entries[i] = (this.entries[i] & ~0xf) | status;
                }
            }
        }

        private void Post(int message, IntPtr wParam, IntPtr lParam)
        {
            PostMessage(this.windowHandle, message, wParam, lParam);
        }

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        #endregion
    }
}
