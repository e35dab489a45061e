/*
 * Buffers profiler events (new processes, threads and assemblies, method entries and exits, and
 * point hits) in memory and saves them to a new SQLite file in the current directory. The first
 * metadata registration opens the database, creates every table, stores the instrumentation
 * metadata tree and starts a background thread that flushes the buffer every two seconds in
 * batched transactions. Event callbacks only append to the shared list under _fileSync, while
 * writes on the connection are serialized by _dbSync. Stop ends the background loop, waits for it,
 * then runs one last flush that also closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using NetPerf.Core.Interfaces;
using SQLite;

namespace NetPerf.Client
{
    using NetPerf.Core;

    /// <summary>
    /// Non-generic events that arrive before any metadata is registered stay in the buffer, because
    /// the flushing thread is only started by the first EnsureDB call.
    /// </summary>
    public class SqLiteIMessageProcessor : IMessageProcessor
    {
        /// <summary>
        /// Built once per instance from a fresh GUID, so each processor writes to its own database
        /// file.
        /// </summary>
        private string _filePath;
        long _pointCallCounter;
        SQLiteConnection _db;
        /// <summary>
        /// Runs InsertThread; it is created by the first EnsureDB call and cleared by the stopping
        /// flush.
        /// </summary>
        private Thread _timingSaver;
        /// <summary>
        /// Set by Stop and read by InsertThread after each flush, so the loop ends after the flush
        /// that follows the flag being set.
        /// </summary>
        bool _threadComplete;
        /// <summary>
        /// Last id handed out to a generic-parameter row; it is pre-incremented, so ids start at 1,
        /// and it changes only under the dictionary's SyncRoot lock.
        /// </summary>
        int _genericParameterId;
        /// <summary>
        /// Guards _items when appending and when swapping, _insertingLastRecords, and the teardown
        /// of the thread and connection.
        /// </summary>
        private object _fileSync = new object();
        /// <summary>
        /// Serializes use of _db between the saver thread, generic-parameter inserts and later
        /// metadata registrations.
        /// </summary>
        private object _dbSync = new object();

        void Log(string message)
        {            
            Console.WriteLine(message);
        }
        /// <summary>
        /// Typed as object so records of different tables share one buffer and one InsertAll call.
        /// </summary>
        List<object> _items = new List<object>();
        /// <summary>
        /// Each flush commits at most this many records per transaction.
        /// </summary>
        int RecordsToSavePerTransaction = 50000;
        /// <summary>
        /// Cache of generic-argument rows keyed by the comma-joined type names, so each distinct
        /// combination is inserted once.
        /// </summary>
        Dictionary<string, TimingGenericParameters> _genericParameters = new Dictionary<string, TimingGenericParameters>();

        public SqLiteIMessageProcessor()
        {
            _filePath = System.IO.Path.Combine(Environment.CurrentDirectory, Guid.NewGuid() + ".db3");
        }

        public void RegisterMetadata(string assemblyName, string ilMetadata)
        {
            // A null metadata string registers nothing and does not open the database.
            if (ilMetadata != null)
            {
                var data = InstrumentationData.Deserialize(ilMetadata);
                EnsureDB(data);
            }
        }

        public void AddMetadata(InstrumentationData data)
        {            
            EnsureDB(data);
        }

        public void OnNewProcess(int processId, long ticksPerSecond, long timestamp, string processName, string machineName)
        {            
            var item = new TimingProcess()
                {
                    MachineName = machineName, 
                    ProcessId = processId, 
                    ProcessName = processName, 
                    TicksPerSecond = ticksPerSecond, 
                    TimeStamp = timestamp
                };
            // Callbacks only build a record and append it, so the profiled thread pays for one
            // allocation and a short lock.
            lock (_fileSync)
            {
                _items.Add(item);
            }
        }

        public void OnNewThread(int processId, long timestamp, int threadId, string threadName)
        {            
            var item = new TimingThread()
            {
                ProcessId = processId, 
                ThreadId = threadId, 
                ThreadName = threadName, 
                TimeStamp = timestamp
            };
            lock (_fileSync)
            {
                _items.Add(item);
            }
        }

        public void OnNewAssembly(int processId, long timestamp, string assemblyIdentity)
        {            
            var item = new TimingAssembly()
                {
                    AssemblyIdentity = assemblyIdentity, 
                    ProcessId = processId, 
                    TimeStamp = timestamp
                };
            lock (_fileSync)
            {
                _items.Add(item);
            }
        }

        public void OnMethodEntered(int processId, int moduleId, int threadId, long timestamp, int methodId)
        {
            var item = new TimingMethod()
                {
                    Enter = true, 
                    MethodId = methodId, 
                    ModuleId = moduleId, 
                    ProcessId = processId, 
                    ThreadId = threadId, 
                    TimeStamp = timestamp
                };
            lock (_fileSync)
            {
                _items.Add(item);
            }
        }

        public void OnGenericMethodEntered(int processId, int moduleId, int threadId, long timestamp, int methodId,
                                           string[] classTypes, string[] methodTypes)
        {
            // Generic arguments are resolved to cached rows right away, so a combination not seen
            // before is written to the database from the calling thread; a null array leaves its
            // column null.
            var item = new TimingMethod()
                {
                    Enter = true, 
                    MethodId = methodId, 
                    ModuleId = moduleId, 
                    ProcessId = processId, 
                    ThreadId = threadId, 
                    TimeStamp = timestamp, 
                    ClassTypes = classTypes != null ? GetGenericParameters(classTypes) : null, 
                    MethodTypes = methodTypes != null ? GetGenericParameters(methodTypes) : null
                };
            lock (_fileSync)
            {
                _items.Add(item);
            }
        }

        public void OnMethodExited(int processId, int moduleId, int threadId, long timestamp, int methodId)
        {
            // Exits go to the same table as entries and are told apart only by Enter being false.
            var item = new TimingMethod()
                {
                    Enter = false, 
                    MethodId = methodId, 
                    ModuleId = moduleId, 
                    ProcessId = processId, 
                    ThreadId = threadId, 
                    TimeStamp = timestamp
                };
            lock (_fileSync)
            {
                _items.Add(item);
            }
        }

        public void OnGenericMethodExited(int processId, int moduleId, int threadId, long timestamp, int methodId,
                                          string[] classTypes, string[] methodTypes)
        {
            var item = new TimingMethod()
                {
                    Enter = false, 
                    MethodId = methodId, 
                    ModuleId = moduleId, 
                    ProcessId = processId, 
                    ThreadId = threadId, 
                    TimeStamp = timestamp, 
                    ClassTypes = classTypes != null ? GetGenericParameters(classTypes) : null, 
                    MethodTypes = methodTypes != null ? GetGenericParameters(methodTypes) : null
                };
            lock (_fileSync)
            {
                _items.Add(item);
            }
        }

        public void OnPointHit(int processId, int moduleId, int threadId, long timestamp, int pointId)
        {
            _pointCallCounter++;            
            var item = new TimingPoint()
                {                    
                    ModuleId = moduleId, 
                    PointId = pointId, 
                    ProcessId = processId, 
                    ThreadId = threadId, 
                    TimeStamp = timestamp
                };
            lock (_fileSync)
            {
                _items.Add(item);
            }
        }

        public void Stop(int processId, long timestamp)
        {
            // Order matters: the flag lets InsertThread leave its loop, Join waits for its current
            // flush or sleep to end, and only then does the final flush run, so the two flushes
            // never overlap.
            _threadComplete = true;
            // Null when no metadata was ever registered, in which case there is no thread to wait
            // for.
            _timingSaver?.Join();
            ShutDownService();
        }

        void EnsureDB(InstrumentationData data)
        {
            // First call: the schema is built without taking _dbSync because no saver thread
            // exists yet.
            if(_db == null)
            {
                _db = new SQLiteConnection(_filePath);
                // Turning off synchronous writes gives up durability on power loss in exchange for
                // faster inserts.
                _db.Execute("PRAGMA synchronous = OFF");
                _db.CreateTable<TimingGenericParameters>();
                _db.CreateTable<TimingAssembly>();
                // TimingMethod gets an index over its ClassTypes and MethodTypes columns.
                _db.CreateTable<TimingMethod>( tableIndex: new[]{"ClassTypes", "MethodTypes"});
                _db.CreateTable<TimingPoint>();
                _db.CreateTable<TimingProcess>();
                _db.CreateTable<TimingThread>();
                _db.CreateTable<InstrumentationData>( new TableNameAttribute("InstrumentationData"));
                _db.CreateTable<InstrumentationAssemblyData>( new TableNameAttribute("InstrumentationAssemblyData"));
                _db.CreateTable<InstrumentationModuleData>( new TableNameAttribute("InstrumentationModuleData"));
                _db.CreateTable<InstrumentationSourceFileData>( new TableNameAttribute("InstrumentationSourceFileData"));
                _db.CreateTable<InstrumentationTypeData>( new TableNameAttribute("InstrumentationTypeData"));
                _db.CreateTable<InstrumentationMethodData>( new TableNameAttribute("InstrumentationMethodData"));
                _db.CreateTable<InstrumentationPointData>( new TableNameAttribute("InstrumentationPointData"));
                InsertAssemblyMetadata(_db, data);

                // The saver is started only after the schema and the first metadata set are in
                // place.
                _timingSaver = new Thread(InsertThread);
                _timingSaver.Name = "Timing Saver";
                _timingSaver.IsBackground = true;
                _timingSaver.Start();

                return;
            }
            // Later registrations take _dbSync because the saver thread may be writing at the same
            // time.
            lock (_dbSync)
            {
                InsertAssemblyMetadata(_db, data);
            }
        }

        TimingGenericParameters GetGenericParameters(string[] types)
        {
            if (types == null)
            {
                return null;
            }
            // For example ["System.Int32", "System.String"] gives the key
            // "System.Int32,System.String", so the same types in another order form a different
            // key.
            var key = string.Join(",", types);
            TimingGenericParameters genericParameters = null;
           
            // This lock is still held when _dbSync is taken below, so any code that takes both
            // locks must take them in this order.
            lock (((System.Collections.ICollection)_genericParameters).SyncRoot)
            {
                _genericParameters.TryGetValue(key, out genericParameters);                
            }

            //avoid the lock, but do another check after you have the lock before inserting...
            if (genericParameters != null)
            {
                return genericParameters;
            }

            lock (((System.Collections.ICollection)_genericParameters).SyncRoot)
            {
                //after you get a lock, have to check the key again because someone else could have inserted it.
                if (!_genericParameters.TryGetValue(key, out genericParameters))
                {
                    genericParameters = new TimingGenericParameters
                    {
                        GenericParameterId = ++_genericParameterId,
                        Types = key
                    };                    
                    // The row is stored before it is cached, so every cached entry has a stored
                    // row with the same id.
                    lock(_dbSync)
                    {
                        _db.Insert(genericParameters);    
                    }
                    _genericParameters[key] = genericParameters;
                }
            }            
            return genericParameters;
        }

        /// <summary>
        /// Each pass flushes, checks the stop flag and then sleeps 2000 ms, so a stop flagged
        /// during the sleep still gets one more flush before the thread exits.
        /// </summary>
        void InsertThread()
        {
            while (true)
            {
                InsertTimingInformation(false);
                if (_threadComplete)
                {
                    break;
                }
                Thread.Sleep(2000);
            }
        }

        static void InsertAssemblyMetadata(SQLiteConnection db, InstrumentationData data)
        {
            // Null data stores nothing.
            if (data != null)
            {
                //if it already exists in the database, skip the asssembly.                    
                var cmd = db.CreateCommand("Select * from " + typeof (InstrumentationData).Name +   " Where InstanceHash = ?", data.instanceHash);
                // A stored row with the same InstanceHash means this metadata set was saved
                // before, so the whole tree is skipped.
                var exists = cmd.ExecuteQuery<InstrumentationData>().FirstOrDefault() != null;
                if (exists)
                {
                    return;
                }

                // The whole tree goes into one transaction so the duplicate-module check below can
                // roll back every row of this set.
                db.BeginTransaction();

                //insert the assembly
                db.Insert(data, typeof (InstrumentationData));
                // Assemblies and modules are enumerated without null checks, unlike the source
                // files, types, methods and points below.
                foreach (var asm in data.assemblies)
                {
                    db.Insert(asm, typeof (InstrumentationAssemblyData));
                    foreach (var module in asm.modules)
                    {
                        //if it already exists in the database, skip the module.
                        cmd = db.CreateCommand("Select * from " + typeof(InstrumentationModuleData).Name + " Where Id = ?", module.id);
                        // Module ids must be unique across all stored metadata; a clash rolls back
                        // this set and throws.
                        var modExists = cmd.ExecuteQuery<InstrumentationModuleData>().FirstOrDefault() != null;
                        if (modExists)
                        {
                            db.Rollback();
                            throw new NotImplementedException("We have no way to resolve duplicate modules at this time.");
                        }

                        db.Insert(module, typeof (InstrumentationModuleData));
                        // A null sourceFiles array is treated as empty.
                        foreach (var sourceFile in module.sourceFiles ?? new InstrumentationSourceFileData[0])
                        {
                            db.Insert(sourceFile, typeof (InstrumentationSourceFileData));
                        }
                        if (module.types != null)
                        {
                            foreach (var type in module.types)
                            {
                                db.Insert(type, typeof (InstrumentationTypeData));
                                if (type.methods != null)
                                {
                                    foreach (var method in type.methods)
                                    {
                                        db.Insert(method, typeof (InstrumentationMethodData));
                                        if (method.points != null)
                                        {
                                            foreach (var point in method.points)
                                            {
                                                db.Insert(point, typeof (InstrumentationPointData));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                db.Commit();
            }
        }

        /// <summary>
        /// Set once the final flush begins; from then on, periodic flushes return without writing.
        /// </summary>
        bool _insertingLastRecords;
        void InsertTimingInformation(bool stop)
        {
            Log("Start InsertTimingInformation:" + stop);
            lock (_fileSync)
            {
                //lock for safe access to _insertingLastRecords

                if (stop)
                {
                    _insertingLastRecords = true;
                    Log("insertingLastRecords");
                }

                // A periodic flush that arrives after stop was requested returns here, so it
                // neither writes nor touches the connection being closed.
                if (!stop && _insertingLastRecords)
                {
                    Log("!stop && insertingLastRecords. exiting save thread.");
                    return;                    
                }
            }

            // Without a connection nothing is written and the buffered items stay where they are.
            if (_db != null)
            {
                List<object> recordsToInsert = null;
                 
                lock (_fileSync)
                {    
                    // An empty buffer ends a periodic flush early, but a stopping flush carries on
                    // so it can still tear down the thread and connection.
                    if (_items.Count == 0 && !stop)
                    {
                        Log("(_items.Count == 0)");
                        return;
                    }

                    // Swapping in a new list lets callbacks keep appending while the old list is
                    // written without holding _fileSync.
                    recordsToInsert = _items;
                    _items = new List<object>();
                }

                 
                int i = 0;
                lock (_dbSync)
                {
                    while (i < recordsToInsert.Count)
                    {
                        _db.BeginTransaction();
                        // For example, 120000 records run three transactions of 50000, 50000 and
                        // 20000 as i takes the values 0, 50000 and 100000 and the loop ends at
                        // 150000.
                        var inserted = _db.InsertAll(recordsToInsert.Skip(i).Take(RecordsToSavePerTransaction));
                        _db.Commit();
                        i += RecordsToSavePerTransaction;
                        Log("inserted:" + inserted + "=>" + stop);
                    }
                }
            }

            lock (_fileSync)
            {
                // Teardown happens only on the stopping call.
                if (stop)
                {
                    Log("stop");
                    if (_timingSaver != null)
                    {
                        if (_timingSaver.IsAlive)
                        {
                            Log("IsAlive");
                            // A saver thread still alive at this point is aborted rather than
                            // waited on.
                            _timingSaver.Abort();
                        }
                        _timingSaver = null;
                    }

                    if (_db != null)
                    {
                        _db.Close();
                        // Clearing _db makes any later flush skip the write block.
                        _db = null;
                    }                    
                }
            }

            Log("End InsertTimingInformation:" + stop);
        }

        void ShutDownService()
        {
            // This is the only call that passes true, which makes the flush write everything left
            // and then close the thread and connection.
            InsertTimingInformation(true);
        }
    }
}
