/*
 * Keeps one process-wide stack of EventHandler callbacks and runs them when the current AppDomain
 * unloads or the process exits. The static constructor builds the single instance, and its private
 * constructor hooks one method to both events. AddHandler pushes callbacks and the unload method
 * walks them, both under one static lock.
 */
using System;
using System.Collections;
using System.Security;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace CrtImplementationDetails
{
    class ModuleUninitializer : Stack
    {
        internal static ModuleUninitializer _ModuleUninitializer;
        private static object @lock;

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock is assigned before the instance is built, so it is never null when
            // AddHandler or the unload handler takes it.
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(SingletonDomainUnload);
            // One delegate is attached to both events, so the stored callbacks run on each of
            // these events that is raised.
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockedTaken = false;
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                // The ref overload sets lockedTaken only once the lock is held, so the finally
                // block never releases a lock it did not take.
                Monitor.Enter(@lock, ref lockedTaken);

                // The callback is prepared here, at registration, instead of at unload time.
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (lockedTaken)
                    Monitor.Exit(@lock);
            }
        }

        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockedTaken = false;
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockedTaken);
                // Stack enumeration runs newest first: handlers added A then B are called B, then
                // A.
                foreach (EventHandler handler in this)
                    handler(source, arguments);
            }
            finally
            {
                if (lockedTaken)
                    Monitor.Exit(@lock);
            }
        }
    }


    [Serializable]
    class OpenMPWithMultipleAppdomainsException : Exception
    {
        public OpenMPWithMultipleAppdomainsException()
            : base()
        { }

        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
