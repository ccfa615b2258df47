using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using AccountInfoLibrary;
using LoggerService;
using Resources;
using ServiceClientProxies;

namespace LoggerLibrary
{
	public class Logger
	{
		[XmlRoot("Logs")]
		public class LogEntryList : List<LogEntry>
		{
		}

		/// <summary>
		/// just to keep track of the types of information to be logged
		/// </summary>
		public enum LogType : int
		{
			Error,
			Warning,
			Information,
			Verbose
		}

		/// <summary>
		/// Timestamps of the recent occurrences of one log entry
		/// </summary>
		private struct ThrottleState
		{
			public List<DateTime> timestamps;
		}

		private static readonly string LOGKEY_ENTRY = EmbeddedStringReader.ReadString(607);
		private static readonly string LOGKEY_DETAILS = EmbeddedStringReader.ReadString(618);
		private static readonly string LOGKEY_APPLICATIONPATH = EmbeddedStringReader.ReadString(683);

		private string _applicationName;

		public bool ShowTraceOutput;

		private Guid _accountID;

		private bool _multiInstance;

		private System.Threading.Timer m_timer;

		private BackgroundWorker m_workerThread;

		private LogEntryList _logEntries;

		private Stopwatch m_serverStopWatch;

		private Dictionary<string, ThrottleState> _recentEntryTimestamps;

		private bool _compressDuplicates;

		/// <summary>
		/// Class to keep record of a log entry
		/// </summary>
		public class LogEntry
		{
			/// <summary>
			/// string key indicating the entry to log
			/// </summary>
			public string entry
			{
				get
				{
					return _kvpParams.ContainsKey(LOGKEY_ENTRY) ? _kvpParams[LOGKEY_ENTRY] : null;
				}
				set
				{
					if ( _kvpParams.ContainsKey(LOGKEY_ENTRY))
					{
						_kvpParams[LOGKEY_ENTRY] = value;
					}
					else
					{
						_kvpParams.Add(LOGKEY_ENTRY, value);
					}
				}
			}
			/// <summary>
			/// detailed log entry, if any. Can be null
			/// </summary>
			public string details
			{
				get
				{
					return _kvpParams.ContainsKey(LOGKEY_DETAILS) ? _kvpParams[LOGKEY_DETAILS] : null;
				}
				set
				{
					if (_kvpParams.ContainsKey(LOGKEY_DETAILS))
					{
						_kvpParams[LOGKEY_DETAILS] = value;
					}
					else
					{
						_kvpParams.Add(LOGKEY_DETAILS, value);
					}
				}
			}

			public SerializeDictionary.SerializableDictionary<string, string> kvpParams
			{
				get
				{

					return _kvpParams;
				}
				set
				{
					// This merges rather than replaces: keys already present but missing from
					// value are kept. A null value throws.
					foreach( string thisKey in value.Keys)
					{
						if(_kvpParams.ContainsKey(thisKey))
						{
							_kvpParams[thisKey] = value[thisKey];
						}
						else
						{
							_kvpParams.Add(thisKey, value[thisKey]);
						}
					}
				}
			}

			[XmlIgnore]
			public Dictionary<string, string> dictionaryParams
			{
				get
				{
					// A copy is returned, so changing it does not alter the entry.
					Dictionary<string, string> d = new Dictionary<string, string>();
					foreach(KeyValuePair<string, string> kvp in _kvpParams)
					{
						d.Add( kvp.Key, kvp.Value);
					}

					return d;
				}
			}
			/// <summary>
			/// the local time stamp that the entry was logged.
			/// </summary>
			public DateTime time { get; set; }
			/// <summary>
			/// the type of log entry
			/// </summary>
			public LogType type { get; set; }
			/// <summary>
			/// string to qualify the log entry
			/// </summary>
			SerializeDictionary.SerializableDictionary<string, string> _kvpParams = new SerializeDictionary.SerializableDictionary<string, string>();

			/// <summary>
			/// Formats the log entry into a string that can be logged or written to a file
			/// </summary>
			/// <param name="noDate">whether to leave out the time stamp of the entry</param>
			/// <returns>a formatted string</returns>
			public string ToString(bool noDate)
			{
				string log_string = string.Empty;
				if (noDate == false)
					log_string += string.Format("[{0}]", this.time);

				log_string += string.Format("[{0}]", this.type.ToString());
				// Every parameter, including the entry and its details, is written out as key and
				// value.
				log_string += string.Join(",", (from kvp in this.kvpParams select string.Format(EmbeddedStringReader.ReadString(1084), kvp.Key, kvp.Value)).ToArray());

				return log_string;
			}

			public override string ToString()
			{
				return this.ToString(false);
			}
		}

		public Logger(string applicationName, bool multiInstance = false) : this(applicationName, null, App.AppSettings.accountInfo.ID, multiInstance)
		{
		}

		public Logger(string applicationName, bool? allowUpload, bool multiInstance = false) : this(applicationName, allowUpload, App.AppSettings.accountInfo.ID, multiInstance)
		{
		}

		public Logger(string applicationName, Guid accountID, bool multiInstance = false) : this(applicationName, null, accountID, multiInstance)
		{
		}

		public Logger(string applicationName, bool? allowUpload, Guid accountID, bool multiInstance = false)
		{
			this.ShowTraceOutput = EmbeddedResourceReader.ReadInt32(348) != 0;
			this._logEntries = new LogEntryList();
			this.m_serverStopWatch = new Stopwatch();
			this._recentEntryTimestamps = new Dictionary<string, ThrottleState>();
			this._applicationName = applicationName;
			this._accountID = accountID;
            this._multiInstance = multiInstance;

            this.LogLevel = (LogType)EmbeddedResourceReader.ReadInt32(372);
			this.m_workerThread = new BackgroundWorker();
			this.m_workerThread.DoWork += this.m_workerThread_DoWork;
			this.LogSizeKB_Max = EmbeddedResourceReader.ReadInt32(352);
            this.CompressDuplicates = EmbeddedResourceReader.ReadInt32(356) != 0;
			this.AllowUpload = EmbeddedResourceReader.ReadInt32(360) != 0;
			// An explicit allowUpload argument overrides the configured default.
			if (allowUpload != null)
				this.AllowUpload = allowUpload.Value;
			// Entries left on disk are loaded before the timer starts, so the first upload
			// includes them.
			this.LoadLeftoverLogEntries();

			this.m_timer = new System.Threading.Timer(new TimerCallback(this.uploadTimerTick));
			this.m_timer.Change(EmbeddedResourceReader.ReadInt32(364), EmbeddedResourceReader.ReadInt32(368));
			this.writeTraceMessage(EmbeddedStringReader.ReadString(855) + this._applicationAccountPath);

			// The server clock offset is measured on its own thread so the constructor does not
			// wait on the service. A failure there is only written to the trace.
			System.Threading.Thread serverOffsetThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.measureServerOffsetHandler));
			serverOffsetThread.Start();
		}

		/// <summary>
		/// Maximum size of log file in KB.
		/// </summary>
		public int LogSizeKB_Max { get; set; }

		/// <summary>
		/// Whether to allow this instance to upload log entries to the logging service
		/// </summary>
		public bool AllowUpload { get; set; }

		private XmlSerializer _xmlSer
		{
			get
			{
				// The serializer is created once per Logger, on first use.
				if (this._xmlSerializer == null)
				{
					this._xmlSerializer = new XmlSerializer(typeof(LogEntryList));
				}

				return this._xmlSerializer;
			}
		}

		private string _applicationAccountPath
		{
			get
			{
				// Logs are kept per account under the common application data folder.
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.Format("{0}\\Logger", _accountID.ToString()));
			}
		}

		private string m_currentLogFile
		{
			get
			{
				// The process id is part of the file name so that concurrent processes write
				// separate files.
				if (this._multiInstance)
				{
					string path_root = _applicationName;
					string extensions = EmbeddedStringReader.ReadString(49);
					int pId = System.Diagnostics.Process.GetCurrentProcess().Id;
					string instanceString = string.Concat(path_root, extensions, pId.ToString(), EmbeddedStringReader.ReadString(58));

					return instanceString;
				}

				return _applicationName + EmbeddedStringReader.ReadString(67);
			}
		}
        /// <summary>
        /// determines what LogType to output to file.
        /// </summary>
		public LogType LogLevel { get; set; } = LogType.Error;

		/// <summary>
		/// set the logging level
		/// </summary>
		[Obsolete("Use LogLevel to set the logging threshold")]
		public bool verbose
		{
			get
			{
				return LogLevel >= LogType.Verbose;
			}
			set
			{
				// The setter only ever raises the level, so assigning false has no effect.
				if (LogLevel < LogType.Verbose)
				{
					this.LogLevel = LogType.Verbose;
				}
			}
		}

		/// <summary>
		/// To synchronize uploading any outstanding logs on a separate thread once every X timer interval.
		/// </summary>
		/// <param name="o">nothing</param>
		void uploadTimerTick(object o)
		{
			// IsBusy and RunWorkerAsync are checked and called under one lock, so overlapping
			// timer ticks cannot both start the worker. RunWorkerAsync throws when the worker is
			// already busy.
			BackgroundWorker work_thread = this.m_workerThread;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(work_thread, ref lockTaken);
				if (this.m_workerThread.IsBusy == false)
					this.m_workerThread.RunWorkerAsync(true);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(work_thread);
				}
			}
		}

		private void m_workerThread_DoWork(object sender, DoWorkEventArgs e)
        {
            this.uploadLogsToServiceAndClear();
        }

		private XmlSerializer _xmlSerializer = null;

		public TimeSpan? ServerTimeDifference = null;

		private DateTime? m_lastTimeOffsetMeasuredUTC = null;

		/// <summary>
		/// Writes the in-memory log entries to the log file, trimming the oldest ones first when the file has grown past its maximum size.
		/// </summary>
		/// <param name="numRetries">how many attempts to make when the file cannot be written</param>
		public void FlushToDisk(int numRetries = 0)
		{
			// This is the same monitor that Log and the upload loop take, so the list cannot
			// change while it is trimmed or serialized.
			lock (this)
			{
				int attempt;
				// A failure while checking or trimming is ignored so that the write below still
				// runs.
				try
				{
					FileInfo logFile = new FileInfo(Path.Combine(this._applicationAccountPath, this.m_currentLogFile));
					if (logFile.Exists)
					{
						double sizeRatio = (double)logFile.Length / (double)(this.LogSizeKB_Max * EmbeddedResourceReader.ReadInt32(40));
						if (sizeRatio >= EmbeddedResourceReader.ReadDouble(44))
						{
							// Removal starts at index 0, and entries are only ever appended, so
							// the oldest entries are dropped first. A note entry recording how
							// many were removed and the size limit is added at the end.
							int removeCount = (int)((EmbeddedResourceReader.ReadDouble(52) - EmbeddedResourceReader.ReadDouble(60) / sizeRatio) * this._logEntries.Count);
							int remaining = this._logEntries.Count - removeCount;
							// Besides the share set by the size ratio, a further fixed fraction of
							// the entries still left is removed as well.
							removeCount += remaining / EmbeddedResourceReader.ReadInt32(68);
							this._logEntries.RemoveRange(0, removeCount);
							LogEntry trimNote = new LogEntry();
							trimNote.time = DateTime.UtcNow;
							trimNote.type = (LogType)EmbeddedResourceReader.ReadInt32(76);
							trimNote.entry = EmbeddedStringReader.ReadString(82);
							trimNote.details = string.Format(EmbeddedStringReader.ReadString(119), removeCount, this.LogSizeKB_Max);
							this._logEntries.Add(trimNote);
						}
					}
				}
				catch
				{
				}
				// This is a do-while, so at least one write is attempted even when numRetries is
				// 0. numRetries is the total number of attempts: with 3, the file is written up to
				// three times, with a pause before the second and third.
				attempt = 0;
				do
				{
					try
					{
						if (attempt > 0)
							Thread.Sleep(EmbeddedResourceReader.ReadInt32(88));
						Directory.CreateDirectory(this._applicationAccountPath);
						// File.CreateText overwrites the file, so after a successful write it
						// holds exactly the in-memory list, including the trim note.
						using (TextWriter writer = File.CreateText(Path.Combine(this._applicationAccountPath, this.m_currentLogFile)))
							this._xmlSer.Serialize(writer, this._logEntries);
						return;
					}
					catch (Exception ex)
					{
						this.writeTraceMessage(EmbeddedStringReader.ReadString(249) + ex.StackTrace);
						attempt++;
					}
				} while (attempt < numRetries);
				// This is only reached when every attempt failed, because a successful write
				// returns.
				this.writeTraceMessage(EmbeddedStringReader.ReadString(314));
			}
		}

		/// <summary>
		/// Loads the log entries left in the log files into memory. In multi-instance mode the files of processes that are no longer running are loaded and removed.
		/// </summary>
		private void LoadLeftoverLogEntries()
		{
			// Every failure here is swallowed. For example, a missing folder makes GetFiles throw
			// and nothing is loaded.
			try
			{
				List<string> logArray = new List<string>();
				if (this._multiInstance)
				{
					// Each file name is split on two configured characters, and one segment is
					// parsed as the id of the process that wrote the file.
					FileInfo[] logFiles = new DirectoryInfo(this._applicationAccountPath).GetFiles(this._applicationName + EmbeddedStringReader.ReadString(357));
					for (int i = 0; i < logFiles.Length; i++)
					{
						FileInfo logFile = logFiles[i];
						try
						{
							string fileName = logFile.Name;
							char[] separators = new char[2];
							separators[0] = (char)EmbeddedResourceReader.ReadInt32(108);
							separators[1] = (char)EmbeddedResourceReader.ReadInt32(116);
							int processId = int.Parse(fileName.Split(separators)[EmbeddedResourceReader.ReadInt32(120)]);
							Process owner = Process.GetProcesses().SingleOrDefault(x => x.Id == processId);
							// A file whose process is still running belongs to that instance and
							// is left alone. A name that fails to parse lands in the catch below,
							// and the file is treated as left behind.
							if (owner != null && !owner.HasExited)
							{
								continue;
							}
						}
						catch (Exception)
						{
						}
						logArray.Add(logFile.FullName);
					}
				}
				else if (File.Exists(Path.Combine(this._applicationAccountPath, this.m_currentLogFile)))
				{
					logArray.Add(Path.Combine(this._applicationAccountPath, this.m_currentLogFile));
				}
				foreach (string logFileLocation in logArray)
				{
					TextReader reader = File.OpenText(logFileLocation);
					try
					{
						LogEntryList existingEntries = (LogEntryList)this._xmlSer.Deserialize(reader);
						this._logEntries.AddRange(existingEntries);
						reader.Close();
						if (this._multiInstance)
						{
							// The loaded entries now live in this process's list and will be
							// written to its own file, so the other process's file is removed. A
							// single-instance file is instead overwritten by the next flush.
							File.Delete(logFileLocation);
						}
					}
					catch (Exception)
					{
						// A file that cannot be deserialized is deleted, and its entries are lost.
						reader.Close();
						File.Delete(logFileLocation);
					}
				}
			}
			catch
			{
			}
		}

		private void doFreshMeasureOfServerOffset()
		{
			// The first call always measures. Later calls measure again only when the UTC time
			// estimated from the last measurement plus the stopwatch differs from DateTime.UtcNow
			// by more than the configured tolerance.
			if (this.m_lastTimeOffsetMeasuredUTC.HasValue)
			{
				// Only measure again when the local clock has drifted away from the one kept since the last measurement
				TimeSpan drift = (this.m_lastTimeOffsetMeasuredUTC.Value + this.m_serverStopWatch.Elapsed) - DateTime.UtcNow;
				double driftAmount = Math.Abs(drift.TotalMinutes);
				TimeSpan tolerance = TimeSpan.FromMinutes(EmbeddedResourceReader.ReadDouble(128));
				if (driftAmount <= tolerance.TotalMinutes)
					return;
			}
			Stopwatch roundTrip = new Stopwatch();
			ILoggerService webservice = this.getAppWebServices();
			roundTrip.Start();
			DateTime serverTime = webservice.ServerTime();
			roundTrip.Stop();
			// The round-trip time in milliseconds, scaled by a configured factor, is added as
			// ticks to make up for the delay of the call.
			DateTime adjustedServerTime = serverTime + TimeSpan.FromTicks((long)(roundTrip.ElapsedMilliseconds * EmbeddedResourceReader.ReadDouble(136)));
			// The difference is taken against local time, not UTC.
			DateTime localTime = DateTime.Now;
			lock (this)
			{
				// The offset and the measurement time are set together under the lock, so once a
				// measurement has been taken, ServerTimeDifference is never null.
				this.ServerTimeDifference = adjustedServerTime - localTime;
				this.m_lastTimeOffsetMeasuredUTC = DateTime.UtcNow;
				this.m_serverStopWatch.Reset();
				this.m_serverStopWatch.Start();
				this.writeTraceMessage(string.Format(EmbeddedStringReader.ReadString(376), this.ServerTimeDifference));
			}
		}

		private DateTime getSpecifiedLogTimeInServerLocalToServerUTC(DateTime rawTimeFromLog)
		{
			doFreshMeasureOfServerOffset();

			// This .Value is set when reached: doFreshMeasureOfServerOffset either has a stored
			// measurement, measures, or throws before this line.
			DateTime serverTime = rawTimeFromLog + this.ServerTimeDifference.Value;
			return serverTime.ToUniversalTime();
		}

		private ILoggerService getAppWebServices()
		{
			return ServiceChannel.LoggerService;
		}

		private void uploadLogsToServiceAndClear()
		{
			if (App.IsNetworkAlive())
			{
				if (this.AllowUpload)
				{
					var webservice = this.getAppWebServices();
					try
					{
						if (string.Equals(this._applicationName, EmbeddedStringReader.ReadString(459)))
						{
							// The filtering runs only for one configured application name. Entries
							// without the checked key are removed or kept according to a
							// configured flag.
							lock (this)
								this._logEntries.RemoveAll(x => x.kvpParams.ContainsKey(EmbeddedStringReader.ReadString(911))
									? x.kvpParams[EmbeddedStringReader.ReadString(911)].Contains(EmbeddedStringReader.ReadString(928))
									: EmbeddedResourceReader.ReadInt32(380) != 0);
							this.FlushToDisk(EmbeddedResourceReader.ReadInt32(148));
						}
						int numLogsPosted = 0;
						while (this._logEntries.Count > 0)
						{
							lock (this)
							{
								LogEntry logEntry = this._logEntries[0];
								// An entry is removed only after PostLog returns, so an entry
								// whose post throws stays at the head of the list for the next
								// run.
								webservice.PostLog(this._accountID, null, this.getSpecifiedLogTimeInServerLocalToServerUTC(logEntry.time), logEntry.type.ToString(), this._applicationName, logEntry.dictionaryParams);
								this._logEntries.Remove(logEntry);
							}
							Thread.Sleep(TimeSpan.FromMilliseconds(EmbeddedResourceReader.ReadDouble(164)));
							// Every so many posts the list is flushed, so the file on disk
							// reflects the upload progress.
							if (++numLogsPosted % EmbeddedResourceReader.ReadInt32(176) == 0)
							{
								this.FlushToDisk(EmbeddedResourceReader.ReadInt32(180));
							}
						}
					}
					catch (Exception ex)
					{
						writeTraceMessage(EmbeddedStringReader.ReadString(484) + ex.StackTrace);
					}
				}
			}
			// The flush always runs, even when the network is down or uploading is off.
			this.FlushToDisk(EmbeddedResourceReader.ReadInt32(188));
		}

        /// <summary>
        /// When true, then similar logs processed faster than 1 / second will create a main entry then append summary text to the 'details' field every 5
        /// consecutive log entries.  This could save many hundreds of lines per day in the online log report which is identical in text.
        /// </summary>
        public Boolean CompressDuplicates
        {
            get
            {
                return this._compressDuplicates;
            }
            set
            {
                this._compressDuplicates = value;
            }
        }

		protected virtual void Log(LogType type, SerializeDictionary.SerializableDictionary<string, string> values, DateTime logTime)
		{
			// This is where all the logging calls funnel through
			if (type > this.LogLevel)  // Only log if of-level.
				return;
			lock (this)
			{
				LogEntry logEntry = new LogEntry();
				logEntry.time = logTime;
				logEntry.type = type;
				logEntry.kvpParams = values;
				this.writeTraceMessage(logEntry.ToString(EmbeddedResourceReader.ReadInt32(196) != 0));
				// Entries not seen for a second are no longer recent, so their timestamps are dropped.
				DateTime idleBefore = DateTime.UtcNow - TimeSpan.FromSeconds(1);
				foreach (string idleKey in this._recentEntryTimestamps.Where(x => x.Value.timestamps.Last() <= idleBefore).Select(x => x.Key).ToList())
					this._recentEntryTimestamps.Remove(idleKey);
				// The formatted entry serves as the key, so repeats are matched by their text.
				string entryKey = logEntry.ToString(EmbeddedResourceReader.ReadInt32(200) != 0);
				if (this._recentEntryTimestamps.ContainsKey(entryKey) == false)
				{
					ThrottleState val = new ThrottleState();
					val.timestamps = new List<DateTime>();
					val.timestamps.Add(DateTime.UtcNow);
					this._recentEntryTimestamps.Add(entryKey, val);
				}
				else
				{
					// ThrottleState is a struct, but its list is a reference, so adding to this
					// copy updates the list stored in the dictionary.
					ThrottleState val = this._recentEntryTimestamps[entryKey];
					val.timestamps.Add(DateTime.UtcNow);
				}
				bool okToAdd = true;
				if (this.CompressDuplicates)
				{
					// Check for rapid identical log entries.
					DateTime now = DateTime.UtcNow;
					ThrottleState previousTimeStamps = this._recentEntryTimestamps[entryKey];
					// More than 3 timestamps within the last second counts as a burst. During a
					// burst only every fifth occurrence is kept, when the total count minus 2 is a
					// multiple of 5. With counts 7, 12 and 17 the kept entry notes 5, 10 and 15,
					// and the occurrences in between are dropped. The count covers every
					// occurrence since the entry was last a second without repeats.
					if (previousTimeStamps.timestamps.Where(x => now - x < TimeSpan.FromSeconds(1)).Count() > 3)
					{
						ThrottleState val = this._recentEntryTimestamps[entryKey];
						// Only post a 'note' about this every 5 occurrences to keep the log length from ballooning out of control
						if (((val.timestamps.Count() - 2) % 5) == 0)
						{
							// Make a note about this.
							if (logEntry.details == null)
								logEntry.details = string.Format(EmbeddedStringReader.ReadString(547), val.timestamps.Count() - 2);
							else
								logEntry.details = string.Format(EmbeddedStringReader.ReadString(572), val.timestamps.Count() - 2, logEntry.details);
						}
						else
							okToAdd = false;
					}
				}
				if (okToAdd)
					this._logEntries.Add(logEntry);
			}
		}

		/// <summary>
		/// Builds the key/value pairs for an entry and its details and logs them
		/// </summary>
		/// <param name="type">the type of log entry</param>
		/// <param name="entry">log string</param>
		/// <param name="details">detailed information about the entry</param>
		/// <param name="logTime">time stamp the entry was logged</param>
		private void Log(LogType type, string entry, string details, DateTime logTime)
		{
			SerializeDictionary.SerializableDictionary<string, string> logParams = new SerializeDictionary.SerializableDictionary<string, string>();
			logParams.Add(LOGKEY_ENTRY, entry);
			logParams.Add(LOGKEY_DETAILS, details);
            this.Log(type, logParams, logTime);
		}

		public void LogError(string entry)
		{
            this.Log(LogType.Error, entry, null, DateTime.UtcNow);
		}

		public void LogWarning(string entry)
		{
				this.Log(LogType.Warning, entry, null, DateTime.UtcNow);
		}

		public void LogInformation(string entry)
		{
				this.Log(LogType.Information, entry, null, DateTime.UtcNow);
		}

		public void LogVerbose(string entry)
		{
				this.Log(LogType.Verbose, entry, null, DateTime.UtcNow);
		}

		public void LogDebug(string entry)
		{
			this.writeTraceMessage(entry);
		}

		public void LogError(string entry, string details)
		{
            this.Log(LogType.Error, entry, details, DateTime.UtcNow);
		}

		public void LogWarning(string entry, string details)
		{
				this.Log(LogType.Warning, entry, details, DateTime.UtcNow);
		}

		public void LogInformation(string entry, string details)
		{
				this.Log(LogType.Information, entry, details, DateTime.UtcNow);
		}

		public void LogVerbose(string entry, string details)
		{
				this.Log(LogType.Verbose, entry, details, DateTime.UtcNow);
		}

		public void LogError(string entry, string details, DateTime timestamp)
		{
			this.Log(LogType.Error, entry, details, timestamp);
		}

		public void LogWarning(string entry, string details, DateTime timestamp)
		{
			this.Log(LogType.Warning, entry, details, timestamp);
		}

		public void LogInformation(string entry, string details, DateTime timestamp)
		{
			this.Log(LogType.Information, entry, details, timestamp);
		}

		public void LogVerbose(string entry, string details, DateTime timestamp)
		{
			this.Log(LogType.Verbose, entry, details, timestamp);
		}

		public void LogError(SerializeDictionary.SerializableDictionary<string, string> KVPParams, DateTime timestamp)
		{
			{
				this.Log(LogType.Error, KVPParams, timestamp);
			}
		}

		public void LogWarning(SerializeDictionary.SerializableDictionary<string, string> KVPParams, DateTime timestamp)
		{
			{
				this.Log(LogType.Warning, KVPParams, timestamp);
			}
		}

		public void LogInformation(SerializeDictionary.SerializableDictionary<string, string> KVPParams, DateTime timestamp)
		{
			{
				this.Log(LogType.Information, KVPParams, timestamp);
			}
		}

		public void LogVerbose(SerializeDictionary.SerializableDictionary<string, string> KVPParams, DateTime timestamp)
		{
			{
				this.Log(LogType.Verbose, KVPParams, timestamp);
			}
		}

		public void LogError(SerializeDictionary.SerializableDictionary<string, string> KVPParams)
		{
			{
				this.Log(LogType.Error, KVPParams, DateTime.UtcNow);
			}
		}

		public void LogWarning(SerializeDictionary.SerializableDictionary<string, string> KVPParams)
		{
			{
				this.Log(LogType.Warning, KVPParams, DateTime.UtcNow);
			}
		}

		public void LogInformation(SerializeDictionary.SerializableDictionary<string, string> KVPParams)
		{
			{
				this.Log(LogType.Information, KVPParams, DateTime.UtcNow);
			}
		}

		public void LogVerbose(SerializeDictionary.SerializableDictionary<string, string> KVPParams)
		{
			{
				this.Log(LogType.Verbose, KVPParams, DateTime.UtcNow);
			}
		}
		public void LogError(Exception ex)
		{
			var logParams = new SerializeDictionary.SerializableDictionary<string, string>();
			// A null exception is still logged, with fallback message and stack trace text.
			logParams[LOGKEY_ENTRY] = ex?.Message ?? EmbeddedStringReader.ReadString(633);
			logParams[LOGKEY_DETAILS] = ex?.StackTrace ?? "No Stack Trace";
			logParams[LOGKEY_APPLICATIONPATH] = ex?.Source;
			this.Log(LogType.Error, logParams, DateTime.UtcNow);
		}

		public void LogError(string message, Exception ex)
		{
			var logParams = new SerializeDictionary.SerializableDictionary<string, string>();
			logParams[LOGKEY_ENTRY] = string.Concat(message, EmbeddedStringReader.ReadString(702), ex?.Message ?? EmbeddedStringReader.ReadString(633), EmbeddedStringReader.ReadString(707));
			logParams[LOGKEY_DETAILS] = ex?.StackTrace ?? "No Stack Trace";
			logParams[LOGKEY_APPLICATIONPATH] = ex?.Source;
			this.Log(LogType.Error, logParams, DateTime.UtcNow);
		}
        
        /// <summary>
        /// Writes a message to the trace output when trace output is enabled
        /// </summary>
        /// <param name="message"></param>
        void writeTraceMessage(string message)
        {
            try
            {
                if (ShowTraceOutput)
                {
                    System.Diagnostics.Trace.WriteLine(string.Concat(new string[] { ":::", DateTime.UtcNow.ToString(), " for Logger:", this._applicationName, ":", message }));
                }
            }
            catch
            {
            }
        }

		private void measureServerOffsetHandler()
		{
			try
			{
				this.doFreshMeasureOfServerOffset();
			}
			catch (Exception ex)
			{
				this.writeTraceMessage(EmbeddedStringReader.ReadString(725) + ex.Message);
			}
		}
    }
}
