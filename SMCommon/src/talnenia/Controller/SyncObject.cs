/*
 * Raises a Triggered event in-process, across processes through a named manual-reset
 * EventWaitHandle, or both, as chosen by SyncMode. The constructor opens the named handle and a
 * private terminate handle, then calls Start, which runs a background task waiting on both. Each
 * wake from the named handle invokes Triggered unless this instance signalled it itself, then
 * resets the handle. Stop sets the terminate handle, which ends the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Logging;

namespace talnenia.Controller
{
    public class SyncObject : IDisposable
    {
        /// <summary>
        /// Values combine as bit flags: Both is Local plus Global, and Trigger tests each bit with
        /// a bitwise AND.
        /// </summary>
        public enum SyncModeType : int
        {
            None = 0,
            /// <summary>
            /// 로컬에서만 통보
            /// </summary>
            Local = 1,
            /// <summary>
            /// 전역에 통보
            /// </summary>
            Global = 2,
            /// <summary>
            /// 로컬, 전역 모두 통보
            /// </summary>
            Both = 3
        }

        EventWaitHandle eventHandleTerminate;
        EventWaitHandle eventHandleExternal;

        /// <summary>
        /// Set just before signalling the named handle so that this instance's own listener skips
        /// the wake it caused.
        /// </summary>
        private bool selfTrigger = false;

        public delegate void TriggeredDelegate();
        public event TriggeredDelegate Triggered;

        public string Name { get; private set; }
        public bool Started { get; private set; } = false;
        public SyncModeType SyncMode { get; private set; } = SyncModeType.None;
        
        public SyncObject(string name, SyncModeType syncMode)
        {
            try
            {
                Name = name;
                SyncMode = syncMode;

                // Any process creating an event with the same name shares this handle, which
                // carries Global notifications; exceptions in the constructor are swallowed.
                eventHandleExternal = new EventWaitHandle(false, EventResetMode.ManualReset, Name);
                eventHandleTerminate = new EventWaitHandle(false, EventResetMode.ManualReset);

                Start();
            }
            catch
            { }
        }

        ~SyncObject()
        {
            Dispose();
        }
        
        public void Trigger()
        {
            try
            {
                if ((SyncMode & SyncModeType.Local) == SyncModeType.Local)
                {
                    Triggered?.Invoke();
                }
            }
            catch
            { }

            try
            {
                if ((SyncMode & SyncModeType.Global) == SyncModeType.Global)
                {
                    selfTrigger = true;
                    eventHandleExternal?.Set();
                }
            }
            catch
            { }
        }

        public bool Start()
        {
            // Local-only objects need no listener, so no task is started; None still starts one.
            if (SyncMode == SyncModeType.Local)
                return false;

            if (Started)
                return true;

            try
            {
                // A Stop before this left the terminate event set; the new listener must wait again.
                eventHandleTerminate.Reset();
                Task task = new Task(() => Run());
                task.Start();
            }
            catch (Exception e)
            {
                Common.Logging.Log(e, Category.Exception, Priority.Medium);

                return false;
            }

            Started = true;

            return true;
        }

        public void Stop()
        {
            if (Started)
            {
                eventHandleTerminate.Set();
            }
        }

        private void Run()
        {
            EventWaitHandle[] waitHandles = { eventHandleTerminate, eventHandleExternal };

            // WaitAny returns the array index, so 0 (terminate) ends the loop and 1 means the
            // named event fired.
            while (WaitHandle.WaitAny(waitHandles)>=1)
            {
                try
                {
                    if(!selfTrigger)
                    {
                        Triggered?.Invoke();
                    }
                }
                catch
                { }

                selfTrigger = false;
                // A manual-reset handle stays signalled until reset; without this the loop would
                // wake again at once.
                eventHandleExternal.Reset();
            }

            // Cleared only after the loop exits, so a later Start can launch a new listener.
            Started = false;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
