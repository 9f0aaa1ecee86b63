using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.Serialization;
using System.Threading;
using System.Diagnostics;

namespace SharedSoftphoneInfo
{
    /// <summary>
    /// Memory mapped file manager. Reuse exiting object or creates a new one. All ressources are automatically 
    ///closed on object destruction (no need to use a using directive but it is recommended)
    /// </summary>
    public class SharedMemoryFile : IDisposable
    {
        #region SharedInfoUpdated notification code

        /// <summary>
        /// SharedInfoUpdated event delegate
        /// </summary>
        private EventHandler sharedInfoUpdatedDelegate;
        /// <summary>
        /// SharedInfoUpdated event wrapper.
        /// Registration to the event must be done after opening the mmf
        /// Not compatible with OBA which automatically register to all event without the provider knowledge.
        /// Also, an object must be able to monitor the mmf without having necessarily registered to it (Session only shared for tapi events)
        /// So, the registration is associated with WaitEventName and separated. There is a one-to-one multicast instance-to-plugin relation.
        /// Note: Plugins can use the bridge network interface instead of wait handle event for cross domain operation
        /// Use the wait handle only for same machine/domain operations
        /// </summary>
        public event EventHandler SharedInfoUpdated
        {
            // Subscribing needs a registered client. The update event name embeds ClientId, and
            // TriggerUpdateEvent only signals names that contain it.
            add
            {
                if (ClientId == Guid.Empty)
                {
                    throw new InvalidOperationException("Client not registered");
                }
                sharedInfoUpdatedDelegate += value;
                // Only the first subscriber creates the wait handle and the thread; later
                // subscribers just join the multicast delegate.
                if (updateEventHandle == null)
                {
                    // register for SharedInfoUpdated event if there is not one yet
                    RegisterForUpdateEvents();
                }
            }
            remove
            {
                // Removing the last handler leaves the thread and the published event name in
                // place. They are only removed in UnregisterClient.
                sharedInfoUpdatedDelegate -= value;
            }
        }
        /// <summary>
        /// Mutex based on the MMF membership change
        /// </summary>
        private Mutex sharedMemoryMutex;
        /// <summary>
        /// Memory mapped file reference
        /// </summary>
        private MemoryMappedFile mmf;

        /// <summary>
        /// Wait event used by the shared memory mapped file to close the notification thread
        /// </summary>
        AutoResetEvent threadKillEvent;
        /// <summary>
        /// Wait event used by the shared memory mapped file to notify when the thread exited
        /// </summary>
        AutoResetEvent threadStoppedEvent;
        /// <summary>
        /// Thread polling the wait event and triggering SharedInfoUpdate event
        /// </summary>
        Thread eventTriggerThread;
        /// <summary>
        /// Wait event used to trigger SharedInfoUpdate event
        /// </summary>
        EventWaitHandle updateEventHandle;
        /// <summary>
        /// Registered unique wait event name expected for each client
        /// </summary>
        string updateEventHandleName;

        #endregion

        /// <summary>
        /// Current client session Id
        /// </summary>
        protected Guid ClientId { get; set; }

        /// <summary>
        /// Maximum local data entries supported
        /// </summary>
        private readonly int maxDataSlots;

        /// <summary>
        /// Shared memory access.
        /// Designed to be use as a base class with a custom data structure
        /// </summary>
        /// <param name="mutexName">Mutex used to synchronize access to memory between clients</param>
        /// <param name="mmfName">Memory mapped file internal name</param>
        /// <param name="mmfSize">Memory mapped file allocated size. This should be large enough to hold all data.</param>
        protected SharedMemoryFile(string mutexName, string mmfName, long mmfSize, int maxDataSlots = 20)
        {
            ClientId = Guid.Empty;
            this.maxDataSlots = maxDataSlots;

            // make the mutex (and all other objects) reusable between instance (in-process usage)
            bool createdNew;
            try
            {
                // The mutex is not initially owned; each operation takes it with WaitOne.
                // Instances in this or other processes that use the same name share one mutex.
                sharedMemoryMutex = new Mutex(false, mutexName, out createdNew);
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException)
            {
                // The field is still null here, so OpenExisting below retries.
                createdNew = false;
            }

            // no need to merge the ifs as we need to catch the exception for the 1st instance and not the others
            if (!createdNew && sharedMemoryMutex == null)
            {
                // This is reached only when the constructor above threw; otherwise the field
                // already holds the mutex.
                sharedMemoryMutex = Mutex.OpenExisting(mutexName);
            }

            // Instances that use the same name share one mapping. Its content lasts as long as any
            // process keeps a handle to it.
            mmf = MemoryMappedFile.CreateOrOpen(mmfName, mmfSize);
        }

        /// <summary>
        /// Register the current object handle to the shared memory file.
        /// If it is the first open instance a new allocation will occur in the MMF and the appliction will be the master.
        /// If it is a subsequent open instance, the previous data is loaded and the local ReferenceCount updated.
        /// </summary>
        /// <param name="clientId">Unique client session id</param>
        /// <returns>False if the maximum number of clients is reached, True otherwise</returns>
        /// <exception cref="System.ArgumentException">Invalid client id</exception>
        /// <exception cref="System.InvalidOperationException">Already Client id is not Empty, this session is already associated with this session</exception>
        public bool RegisterClient(Guid clientId)
        {
            // Guid.Empty is the "not registered" marker used throughout this class.
            if (clientId == Guid.Empty)
            {
                throw new ArgumentException("Invalid clientId");
            }
            if (ClientId != Guid.Empty)
            {
                throw new InvalidOperationException("Already registered");
            }
            // ClientId is set before the mutex is taken, so it stays set even when the slot check
            // returns false. A later call then throws, and UnregisterClient still runs its
            // cleanup.
            ClientId = clientId;

            SharedMemoryContent sharedMemoryContent = null;
            SerializedSharedData sharedData = null;

            try
            {
                try
                {
                    // When AbandonedMutexException is thrown, the mutex is still acquired, so the
                    // finally block must still release it.
                    sharedMemoryMutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // Ignore AbandonedMutexException. Happens when application is killed while holding mutex
                }
                using (MemoryMappedViewStream mmfStream = mmf.CreateViewStream())
                {
                    SharedMemoryContentFormatter formatter = new SharedMemoryContentFormatter();
                    // Length is the view size, not the amount of data written. A mapping that was
                    // never written is recognised by the header check in Deserialize.
                    if (mmfStream.Length > 0)
                    {
                        try
                        {
                            sharedMemoryContent = formatter.Deserialize(mmfStream);
                            if (sharedMemoryContent != null)
                            {
                                // A second instance with the same client id finds the existing
                                // entry and shares it, raising its reference count.
                                sharedMemoryContent.SharedDataCollection.TryGetValue(ClientId, out sharedData);
                            }
                        }
                        catch (System.Exception e)
                        {
                            // Save to ignore, a new one will be created (recovery from invalid stream)
                            Trace.WriteLine(e.Message);
                        }
                    }

                    // Reset the structure on error
                    if (sharedMemoryContent == null)
                    {
                        sharedMemoryContent = new SharedMemoryContent()
                        {
                            EventTriggerHandleNames = new List<string>(),
                            SharedDataCollection = new Dictionary<Guid, SerializedSharedData>()
                        };
                    }

                    // update reference counter
                    if (sharedData == null)
                    {
                        // maxDataSlots limits distinct client ids, not references. With the
                        // default of 20, a 21st id is refused, while any number of instances of an
                        // existing id are accepted.
                        if (sharedMemoryContent.SharedDataCollection.Count < maxDataSlots)
                        {
                            sharedData = new SerializedSharedData() { Id = ClientId, ReferenceCount = 1 };
                            sharedMemoryContent.SharedDataCollection.Add(ClientId, sharedData);
                        }
                        else
                        {
                            // The application should consider itself as opened but the shared data is not valid
                            return false;
                        }
                    }
                    else
                    {
                        sharedData.ReferenceCount++;
                    }

                    // write value back
                    // seek in case the file wasn't empty
                    mmfStream.Seek(0, SeekOrigin.Begin);
                    // Writing from offset 0 can leave the tail of older, longer content after the
                    // new end. The reader stops at its counts, so those bytes are never read.
                    formatter.Serialize(mmfStream, sharedMemoryContent);
                    mmfStream.Close();

                    // This runs while the mutex is still held, so signaled instances that read
                    // through the mutex see the completed write.
                    TriggerUpdateEvent(sharedMemoryContent.EventTriggerHandleNames);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                // ReleaseMutex must run on the same thread that called WaitOne.
                sharedMemoryMutex.ReleaseMutex();
            }
            return true;
        }

        /// <summary>
        /// Unregister from MMF.
        /// Called automatically by Dispose
        /// </summary>
        public void UnregisterClient()
        {
            //Do nothing if we're already disposed
            if (ClientId == Guid.Empty)
            {
                // This check makes repeated calls, and Dispose after an explicit unregister,
                // no-ops for the shared content.
                return;
            }
            
            try
            {
                try
                {
                    sharedMemoryMutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // Ignore AbandonedMutexException. Happens when application is killed while holding mutex
                }

                using (MemoryMappedViewStream mmfStream = mmf.CreateViewStream())
                {
                    SharedMemoryContentFormatter formatter = new SharedMemoryContentFormatter();
                    if (mmfStream.Length > 0)
                    {
                        try
                        {
                            SharedMemoryContent sharedMemoryContent = formatter.Deserialize(mmfStream);
                            SerializedSharedData sharedData;
                            if (sharedMemoryContent != null && sharedMemoryContent.SharedDataCollection.TryGetValue(ClientId, out sharedData))
                            {
                                // update reference counter
                                if (sharedData.ReferenceCount > 0)
                                {
                                    // The decrement is guarded so the count never goes below zero,
                                    // even if the stored count is already zero.
                                    sharedData.ReferenceCount--;
                                }

                                // recycle the dictionary if empty
                                if (sharedData.ReferenceCount == 0)
                                {
                                    // Removing the entry frees a slot counted against
                                    // maxDataSlots.
                                    sharedMemoryContent.SharedDataCollection.Remove(ClientId);
                                }

                                // remove the trigger event if exist
                                sharedMemoryContent.EventTriggerHandleNames.Remove(updateEventHandleName);

                                // unconditionally save the file after deleting the client reference as the file will have to be recreated if someone closes the file at this point
                                try
                                {
                                    // write value back
                                    // seek in case the file wasn't empty
                                    mmfStream.Seek(0, SeekOrigin.Begin);
                                    // Write errors are swallowed here so the local cleanup below
                                    // still runs.
                                    formatter.Serialize(mmfStream, sharedMemoryContent);

                                    // syncrhonize the update with the remaining clients
                                    TriggerUpdateEvent(sharedMemoryContent.EventTriggerHandleNames);
                                }
                                catch (System.Exception)
                                {
                                }
                            }
                        }
                        catch (System.Exception e)
                        {
                            // Save to ignore, a new one will be created (recovery from invalid stream)
                            Trace.WriteLine(e.Message);
                        }
                    }
                    mmfStream.Close();
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                sharedMemoryMutex.ReleaseMutex();
            }

            #region wait event notification 

            // ClientId is cleared first so the add accessor refuses new subscriptions during
            // teardown. The code below waits for the trigger thread to end, so it must not run on
            // that thread, for example from a SharedInfoUpdated handler: the thread sets
            // threadStoppedEvent only after its loop returns.
            ClientId = Guid.Empty;
            if (threadKillEvent != null)
            {
                // This is index 1 in the thread's WaitAny, and signaling it makes the thread leave
                // its loop.
                threadKillEvent.Set();
            }

            // close wait handle    
            if (updateEventHandle != null)
            {
                updateEventHandle.Close();
                updateEventHandle.Dispose();
                // Setting the field to null lets a later registration create a fresh handle
                // through RegisterForUpdateEvents.
                updateEventHandle = null;
            }

            // if we run the thread (delegated called), wait until it has finished
            if (eventTriggerThread != null)
            {
                // should always be non null and signaled here
                threadStoppedEvent.WaitOne();
                eventTriggerThread = null;
            }

            // close resources
            if (threadStoppedEvent != null)
            {
                // This event is closed only after the wait above, since the thread sets it just
                // before exiting.
                threadStoppedEvent.Close();
                threadStoppedEvent.Dispose();
                threadStoppedEvent = null;
            }
            if (threadKillEvent != null)
            {
                threadKillEvent.Close();
                threadKillEvent.Dispose();
                threadKillEvent = null;
            }
            #endregion
        }

        /// <summary>
        /// Dispose object, calls UnregisterClient and close all ressources
        /// </summary>
        public void Dispose()
        {
            // UnregisterClient runs first because it needs the mutex and the mapping, which are
            // closed further down.
            UnregisterClient();

            // for completeness sake but UnregisterClient() first called Set()
            // so less likely to happen
            // trigger thread to exit
            if (threadKillEvent != null)
            {
                threadKillEvent.Set();
            }

            // close handle at the last moment as they are used within UnregisterClient()
            if (sharedMemoryMutex != null)
            {
                // This closes only this instance's handle; the named mutex stays usable by other
                // holders.
                sharedMemoryMutex.Close();
                sharedMemoryMutex.Dispose();
                sharedMemoryMutex = null;
            }

            // close wait handle             
            if (updateEventHandle != null)
            {
                updateEventHandle.Close();
                updateEventHandle.Dispose();
                updateEventHandle = null;
            }
            // ensure the thread is exited before closing its resources
            if (eventTriggerThread != null)
            {
                // should always be non null and signaled here
                threadStoppedEvent.WaitOne();
                eventTriggerThread = null;
            }

            // close resources

            if (mmf != null)
            {
                // When the last handle in any process is closed, the mapping and its content are
                // gone, and the next instance starts from an empty view.
                mmf.Dispose();
                mmf = null;
            }

            if (threadStoppedEvent != null)
            {
                threadStoppedEvent.Close();
                threadStoppedEvent.Dispose();
                threadStoppedEvent = null;
            }
            if (threadKillEvent != null)
            {
                threadKillEvent.Close();
                threadKillEvent.Dispose();
                threadKillEvent = null;
            }
        }

        /// <summary>
        /// Signal all wait event handles associated with each client (session Id) if any is present
        /// </summary>
        /// <param name="eventWaitHandleNames"></param>
        private void TriggerUpdateEvent(List<string> eventWaitHandleNames)
        {
            foreach (string curHandleName in eventWaitHandleNames)
            {
                // Only names built with this ClientId match, so updates reach instances that share
                // this client id and no other client.
                if (curHandleName.Contains(ClientId.ToString()))
                {
                    try
                    {
                        // This throws if the owning instance exited without unregistering. Its
                        // name then stays in the list and is tried again on every update.
                        EventWaitHandle curEventWaitHandle = EventWaitHandle.OpenExisting(curHandleName);
                        if (!curHandleName.Equals(updateEventHandleName))
                        {
                            // The local client must ignore it's own triggers which are sent to other instances
                            // The local instance will read the data directly
                            curEventWaitHandle.Set();
                        }
                        // This closes only the handle opened here; the named event lives on in its
                        // owner.
                        curEventWaitHandle.Close();
                    }
                    catch (Exception ex)
                    {
                        // don't abort execution just because trigger could not be set. The user will miss one change at most.
                        Trace.WriteLine("TriggerUpdateEvent exception: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Create an immutable copy of the current client's data
        /// </summary>
        /// <returns>Client data instance</returns>
        /// <exception cref="System.Runtime.Serialization.SerializationException">Error Deserializing MMF</exception>
        protected SerializedSharedData GetDataCopy()
        {
            SerializedSharedData clonedData = null;
            try
            {
                try
                {
                    sharedMemoryMutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // Ignore AbandonedMutexException. Happens when application is killed while holding mutex
                }
                using (MemoryMappedViewStream mmfStream = mmf.CreateViewStream())
                {
                    SerializedSharedData originalData = null;
                    if (mmfStream.Length > 0)
                    {
                        SharedMemoryContent sharedMemoryContent = new SharedMemoryContentFormatter().Deserialize(mmfStream);
                        if (sharedMemoryContent.SharedDataCollection.TryGetValue(ClientId, out originalData))
                        {
                            // Each call returns a separate object built from freshly read content.
                            clonedData = SerializedSharedData.Clone(originalData);
                        }
                    }
                    mmfStream.Close();
                }
            }
            catch (SerializationException)
            {                
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                sharedMemoryMutex.ReleaseMutex();
            }
            // The result is null when the view is empty, when no entry exists for this client, or
            // when a SerializationException was swallowed.
            return clonedData;
        }

        /// <summary>
        /// Register the client to the SharedInfoUpdated event and modify the MMF to notify other session.
        /// Do nothing if the event is already monitored
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Cannot open MMF or cannot get Mutex (if MMF is accessible, cannot happen too)</exception>
        private void RegisterForUpdateEvents()
        {
            // do nothing if we're already registered
            if (updateEventHandle != null)
            {
                return;
            }
            // A random Guid suffix gives each instance its own handle, even when several instances
            // share one ClientId.
            updateEventHandleName = GetUniqueUpdateEventName();
            // With AutoReset, several Set calls before the thread wakes collapse into one
            // SharedInfoUpdated, and a signal sent before the thread starts waiting is kept until
            // it does. The "Global\" prefix puts the name in the machine-wide namespace, shared
            // across sessions.
            updateEventHandle = new EventWaitHandle(false, EventResetMode.AutoReset, updateEventHandleName);
            if (updateEventHandle != null)
            {
                // get mmf data
                SharedMemoryContent sharedMemoryContent = null;
                try
                {
                    try
                    {
                        sharedMemoryMutex.WaitOne();
                    }
                    catch (AbandonedMutexException)
                    {
                        // Ignore AbandonedMutexException. Happens when application is killed while holding mutex
                    }
                    using (MemoryMappedViewStream mmfStream = mmf.CreateViewStream())
                    {
                        SharedMemoryContentFormatter formatter = new SharedMemoryContentFormatter();
                        if (mmfStream.Length > 0)
                        {
                            try
                            {
                                sharedMemoryContent = formatter.Deserialize(mmfStream);
                            }
                            catch (System.Exception e)
                            {
                                // Save to ignore, a new one will be created (recovery from invalid stream)
                                Trace.WriteLine(e.Message);
                            }
                        }

                        // Reset the structure on error
                        if (sharedMemoryContent == null)
                        {
                            sharedMemoryContent = new SharedMemoryContent()
                            {
                                EventTriggerHandleNames = new List<string>(),
                                SharedDataCollection = new Dictionary<Guid, SerializedSharedData>()
                            };
                        }

                        // Register 
                        sharedMemoryContent.EventTriggerHandleNames.Add(updateEventHandleName);

                        // write value back
                        // seek in case the file wasn't empty
                        mmfStream.Seek(0, SeekOrigin.Begin);
                        formatter.Serialize(mmfStream, sharedMemoryContent);
                        mmfStream.Close();
                    }
                }
                catch (System.Exception)
                {
                    throw;
                }
                finally
                {
                    sharedMemoryMutex.ReleaseMutex();
                }

                // initialize thread if we have the above resources


                // create event to kill thread
                threadKillEvent = new AutoResetEvent(false);

                // create event to signal when thread has died
                threadStoppedEvent = new AutoResetEvent(false);

                // start event trigger thread
                eventTriggerThread = new Thread(DoThreadWork);
                // A new Thread is a foreground thread by default, so it keeps the process alive
                // until UnregisterClient or Dispose signals it to stop.
                eventTriggerThread.Start();
            }
        }

        /// <summary>
        /// Generate a unique session name based on a user defined prefix and a random Guid
        /// </summary>
        /// <returns></returns>
        private string GetUniqueUpdateEventName()
        {
            // The result has the form Global\FenlarioSharedInfoUpdateEvent_{ClientId}_{new Guid},
            // with each Guid in its 36-character hyphenated form.
            return string.Format("{0}_{1}", UpdateEventNamePrefix, Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Prefix of the expected wait event procotol.
        /// Once the instance is registered to the MMF all other registered client will receive the same wait event.
        /// See also TriggerUpdateEvent()
        /// </summary>
        private string UpdateEventNamePrefix
        {
            // ClientId must already be set when this is read; otherwise the name holds the empty
            // Guid and no TriggerUpdateEvent for a real client matches it.
            get { return string.Format("Global\\FenlarioSharedInfoUpdateEvent_{0}", ClientId.ToString()); }
        }

        /// <summary>
        /// Wait/Notification thread work. Triggers event on the first wait event signaled.
        /// Exit when program exit.
        /// </summary>
        private void DoThreadWork()
        {
            bool keepRunning = true;
            // Order matters here. WaitAny returns the lowest signaled index, so a pending update
            // (index 0) is raised before a kill request (index 1) ends the loop.
            WaitHandle[] waitHandles = new WaitHandle[] { updateEventHandle, threadKillEvent };

            while (keepRunning)
            {
                try
                {
                    // wait until something requests termination
                    if (WaitHandle.WaitAny(waitHandles) == 0)
                    {
                        Trace.WriteLine("SharedInfo: Event trigger thread signaled");
                        // Handlers run on this thread, not on the subscriber's thread. An
                        // exception thrown by a handler ends the loop, and no further updates are
                        // raised.
                        if (sharedInfoUpdatedDelegate != null)
                        {
                            //Call Application provided delegate
                            sharedInfoUpdatedDelegate(this, new EventArgs());
                        }
                    }
                    else
                    {
                        // need to exit anyway if WaitAny returns unexpected code
                        keepRunning = false;
                    }
                }
                catch (System.Exception)
                {
                    // need to exit anyway if an exception was raised
                    keepRunning = false;
                }
            }
            Trace.WriteLine("SharedInfo: Event trigger thread terminated");
            // UnregisterClient and Dispose block on this event before closing the events.
            threadStoppedEvent.Set();
        }

        /// <summary>
        /// Set the property of the current client data. If the property does not exists it will be added.
        /// 
        /// </summary>
        /// <param name="propertyName">Expected property</param>
        /// <param name="propertyValue">New string value of the property</param>
        protected void SetProperty(string propertyName, string propertyValue)
        {
            SharedMemoryContent sharedMemoryContent = null;
            SerializedSharedData sharedData = null;

            try
            {
                try
                {
                    sharedMemoryMutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // Ignore AbandonedMutexException. Happens when application is killed while holding mutex
                }
                using (MemoryMappedViewStream mmfStream = mmf.CreateViewStream())
                {
                    SharedMemoryContentFormatter formatter = new SharedMemoryContentFormatter();
                    if (mmfStream.Length > 0)
                    {
                        try
                        {
                            sharedMemoryContent = formatter.Deserialize(mmfStream);
                            if (sharedMemoryContent != null)
                            {
                                sharedMemoryContent.SharedDataCollection.TryGetValue(ClientId, out sharedData);
                            }
                        }
                        catch (System.Exception e)
                        {
                            // Save to ignore, a new one will be created (recovery from invalid stream)
                            Trace.WriteLine(e.Message);
                        }
                    }

                    // Reset the structure on error
                    if (sharedMemoryContent == null)
                    {
                        sharedMemoryContent = new SharedMemoryContent()
                        {
                            EventTriggerHandleNames = new List<string>(),
                            SharedDataCollection = new Dictionary<Guid, SerializedSharedData>()
                        };
                    }

                    // update reference counter
                    if (sharedData == null && sharedMemoryContent.SharedDataCollection.Count < maxDataSlots)
                    {
                        // A new entry is added only when a slot is free. Otherwise the value below
                        // is dropped, but the content is still rewritten and other instances are
                        // still signaled.
                        sharedData = new SerializedSharedData() { Id = ClientId };
                        sharedMemoryContent.SharedDataCollection.Add(ClientId, sharedData);
                    }

                    // Add a new property or overwrite existing one
                    if (sharedData != null)
                    {
                        // An existing key is overwritten.
                        sharedData.Values[propertyName] = propertyValue;
                    }

                    // update value back
                    // seek in case the file wasn't empty
                    mmfStream.Seek(0, SeekOrigin.Begin);
                    formatter.Serialize(mmfStream, sharedMemoryContent);
                    mmfStream.Close();

                    // notify event to any extra clients
                    TriggerUpdateEvent(sharedMemoryContent.EventTriggerHandleNames);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                sharedMemoryMutex.ReleaseMutex();
            }
        }

    }
}
