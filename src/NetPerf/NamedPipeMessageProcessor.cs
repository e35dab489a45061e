/*
 * Collects what a named-pipe message stream reports about profiled processes, threads and
 * instrumentation metadata, holding it in memory before passing each message on to the
 * CoreMessageProcessor base. New processes and threads are appended to lists. Deserialized
 * metadata is stored per instance hash together with two method-id lookups built from it. These
 * updates run under the base class's lockObject. Lookups by module and method id succeed only
 * after RegisterMetadata has stored the metadata that contains them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.Reflection.Emit;
using NetPerf.Core.Interfaces;
using NetPerf.Core;
using System.Diagnostics.Contracts;

namespace NetPerf
{
	internal class NamedPipeMessageProcessor : CoreMessageProcessor, IInstrumentationDataMapAndInstances
	{
		/// <summary>
		/// Keyed by instanceHash; the first metadata registered for a hash is kept, and later
		/// metadata with the same hash is not stored.
		/// </summary>
		private readonly Dictionary<string, InstrumentationData> _knownInstances = new Dictionary<string, InstrumentationData>();
		private readonly Dictionary<string, Dictionary<int, InstrumentationMethodData>> _dataMap = new Dictionary<string, Dictionary<int, InstrumentationMethodData>>();
		/// <summary>
		/// Same keys as _dataMap, but each entry also carries the method's module and type, which
		/// InstrumentDataForMethod returns.
		/// </summary>
		private readonly Dictionary<string, Dictionary<int, InstrumentationMethodDataMapping>> _dataMapFull = new Dictionary<string, Dictionary<int, InstrumentationMethodDataMapping>>();
		private readonly List<TimingThread> _threadList = new List<TimingThread>();
		private readonly List<TimingProcess> _processList = new List<TimingProcess>();

		public NamedPipeMessageProcessor()
			: base()
		{
		}

		/// <summary>
		/// Returns the field itself rather than a copy, so callers see later registrations.
		/// </summary>
		public Dictionary<string, Dictionary<int, InstrumentationMethodData>> DataMap()
		{
			return _dataMap;
		}

		/// <summary>
		/// Takes the first known instance that has a module whose id equals moduleId, then indexes
		/// that instance's full map by methodId. It returns null if no instance has the module, and
		/// the indexer throws if that instance lacks the method id.
		/// </summary>
		public InstrumentationMethodDataMapping InstrumentDataForMethod(int moduleId, int methodId)
		{
			var instancesWithModule = from known in KnownInstances().Values
						from assem in known.assemblies
						from module in assem.modules
						where module.id == moduleId
						select known;

			var toLookup = instancesWithModule.FirstOrDefault();

			if (toLookup != null)
			{
				return this._dataMapFull[toLookup.instanceHash][methodId];
			}

			return null;
		}

		public Dictionary<string, InstrumentationData> KnownInstances()
		{
			return _knownInstances;
		}

		public List<TimingProcess> ProcessList()
		{
			return _processList;
		}

		public List<TimingThread> ThreadList()
		{
			return _threadList;
		}

		public override void OnNewProcess(int processId, long ticksPerSecond, long timestamp, string processName, string machineName)
		{
			lock (lockObject)
			{
				_processList.Add(
					new TimingProcess()
					{
						MachineName = machineName,
						ProcessId = processId,
						ProcessName = processName,
						TicksPerSecond = ticksPerSecond,
						TimeStamp = timestamp
					}
				);

				base.OnNewProcess(processId, ticksPerSecond, timestamp, processName, machineName);
			}
		}

		public override void OnNewThread(int processId, long timestamp, int threadId, string threadName)
		{
			lock (lockObject)
			{
				_threadList.Add(
					new TimingThread()
					{
						ProcessId = processId,
						ThreadId = threadId,
						ThreadName = threadName,
						TimeStamp = timestamp
					}
				);

				base.OnNewThread(processId, timestamp, threadId, threadName);
			}
		}

		public override void RegisterMetadata(string assemblyName, string ilMetadata)
		{
			// Null metadata is dropped entirely, including the call to the base.
			if (ilMetadata != null)
			{
				InstrumentationData known;

				lock (lockObject)
				{
					known = InstrumentationData.Deserialize(ilMetadata);

					if (!_knownInstances.ContainsKey(known.instanceHash))
					{
						_knownInstances[known.instanceHash] = known;

						// Flattens assemblies, modules, types and methods into one map by method
						// id; two methods with the same id in one instance make ToDictionary
						// throw.
						_dataMap[known.instanceHash] = (from assem in known.assemblies
														from module in assem.modules
														from type in module.types
														from meth in type.methods
														select meth).ToDictionary(item => item.id);

						_dataMapFull[known.instanceHash] = (from assem in known.assemblies
															from module in assem.modules
															from type in module.types
															from meth in type.methods
															select
																(new InstrumentationMethodDataMapping()
																{
																	Method = meth,
																	Module = module,
																	Type = type
																})).ToDictionary(item => item.Method.id);
					}
				}

				// Runs outside the lock and even when the hash was already known, so the base sees
				// every non-null registration.
				base.RegisterMetadata(assemblyName, ilMetadata);
			}
		}
	}
}
