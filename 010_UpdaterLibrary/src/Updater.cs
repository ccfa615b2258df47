/*
 * Runs an external installer command, waits for it to finish and returns its collected standard
 * output, standard error and exit code. Without elevation, output is redirected and stored per
 * process in a shared static dictionary that two event handlers fill. On each one-second poll, the
 * windows of the process and its descendants are minimized and then hidden. Descendants are found
 * by walking WMI parent process ids upward. After 30 minutes, descendants and then the process
 * itself are killed. The logger passed to RunInstaller goes into a static field that the handlers
 * and helpers also use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using LoggerLibrary;

namespace UpdaterLibrary
{
	public static class Updater
	{
		// Logger interface
		private static Logger LOGGER;

		// Installer output reader data
		private static Dictionary<Process, ProcessOutput> outputReaderData;
		/// <summary>
		/// Holds the text gathered so far from one process's redirected streams, starting empty so
		/// the handlers can append to it.
		/// </summary>
		private sealed class ProcessOutput
		{
			public string StandardOutput;
			public string StandardError;

			public ProcessOutput()
			{
				StandardOutput = string.Empty;
				StandardError = string.Empty;
			}
		}
		
		// Initialize installer output reader data
		static Updater()
		{
			Updater.outputReaderData = new Dictionary<Process, ProcessOutput>();
		}

		// Constants for window show state
		private const int WindowShowNormal = 1;
		/// <summary>
		/// Only WindowShowMinimized and WindowHide are passed to ShowWindowAsync below.
		/// </summary>
		private const int WindowShowMaximized = 3;
		private const int WindowShowMinimized = 2;
		private const int WindowHide = 0;

		// Define the ShowWindowAsync function import
		[System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
		private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

		/// <summary>
		/// Blocks the caller until the process exits or is killed on timeout. The values of the out
		/// parameters depend on requiresElevation: with elevation, output and error stay empty,
		/// because ShellExecute cannot redirect streams. Only a timeout message can be added to
		/// error in that case.
		/// </summary>
		public static void RunInstaller(string installCommand, string arguments, string workingDir, bool requiresElevation, out string error, out string output, out int exitCode, Logger logger)
		{
			// Set logger
			LOGGER = logger;

			// Reset values
			output = "";
			error = "";

			// Start the process
			bool useShellExecute = false;
			Process process = new Process();
			// Every %WORKING_DIR% placeholder in the arguments is replaced with workingDir before
			// the process starts.
			process.StartInfo = new ProcessStartInfo(installCommand, arguments.Replace("%WORKING_DIR%", workingDir));
			// The separator is this system's: MONO_IOMAP does not map the working directory of a new process.
			process.StartInfo.WorkingDirectory = workingDir + System.IO.Path.DirectorySeparatorChar;
			process.StartInfo.CreateNoWindow = true;
			process.StartInfo.ErrorDialog = false;
			if (requiresElevation)
			{
                // The runas verb only takes effect through ShellExecute, so elevation switches off
                // stream redirection and the output handlers.
                useShellExecute = true;
				process.StartInfo.Verb = "runas"; // Elevate to Administrator
			}
			if (!useShellExecute)
			{
				process.StartInfo.RedirectStandardOutput = true;
				process.StartInfo.RedirectStandardError = true;
			}
			process.StartInfo.UseShellExecute = useShellExecute;
			process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

			LOGGER.LogInformation("Starting process with command '" + process.StartInfo.FileName + "', requiresElevation = " + requiresElevation + ", arguments = " + process.StartInfo.Arguments);
			if (!useShellExecute)
			{
				// The dictionary entry must exist before Start, because the handlers look up their
				// buffer by the sending Process as soon as lines arrive.
				outputReaderData.Add(process, new ProcessOutput());
				process.OutputDataReceived += Process_OutputDataReceived;
				process.ErrorDataReceived += Process_ErrorDataReceived;
			}
            process.Start();
			try
			{
                if (!useShellExecute)
				{
                    // Asynchronous reading can only begin once the process has started with
                    // redirected streams.
                    process.BeginErrorReadLine();
					process.BeginOutputReadLine();
                }
			}
			catch (Exception e)
			{
				LOGGER.LogInformation("Error occurred reading process output. Message = " + e.ToString());
			}

			LOGGER.LogInformation("Process information for new process = " + process.Id);

			// Keep polling until process is done running
			while (!process.WaitForExit((int)TimeSpan.FromSeconds(1).TotalMilliseconds))
			{
				LOGGER.LogInformation("Waiting for process " + process.Id);

				bool timedOut = false;
				// The timeout is measured from the process start time, not from the first poll, so
				// a process running for 30 minutes and one second is marked timed out on the next
				// poll.
				if (DateTime.Now > process.StartTime + TimeSpan.FromMinutes(30))
				{
					timedOut = true;
					error = error + "Process timed out.";
					LOGGER.LogInformation(error);
				}
				else if (!requiresElevation)
				{
					// Hide windows of the process and its children
					try
					{
						// Every process on the system is checked each second. Any failure during
						// this scan is ignored so that polling goes on.
						foreach (Process windowProcess in Process.GetProcesses())
						{
							if (windowProcess.Id != process.Id && !IsProcessChildOf(process, windowProcess))
							{
								continue;
							}
							if (windowProcess.MainWindowHandle != IntPtr.Zero)
							{
								LOGGER.LogInformation("Attempting to hide window of process [" + windowProcess.Id + "]");
								ShowWindowAsync(windowProcess.MainWindowHandle, WindowShowMinimized);
								ShowWindowAsync(windowProcess.MainWindowHandle, WindowHide); // Hide (0) after the minimize so it doesnt popup on the taskbar (show and hide dont do it correctly)
							}
						}
					}
					catch
					{
					}
				}
				if (timedOut)
				{
					// Kill all child processes and the process itself
					Process[] allprocesses = Process.GetProcesses();
					// Descendants are killed before the process itself. Once the process has
					// exited, GetProcessById on its id throws inside IsProcessChildOf, so its
					// direct children would no longer be recognized.
					for (int i = 0; i < allprocesses.Length; i++)
					{
						Process windowProcess = allprocesses[i];
						try
						{
							if (IsProcessChildOf(process, windowProcess))
							{
								LOGGER.LogInformation("Killing child process " + windowProcess.Id);
								windowProcess.Kill();
							}
						}
						catch (Exception e)
						{
							LOGGER.LogInformation("Error occured killing process [" + windowProcess.Id + "]. Message = " + e.ToString());
						}
					}
					try
					{
						if (!process.HasExited)
						{
							LOGGER.LogInformation("Killing process " + process.Id);
							process.Kill();
							// Waits at most 10 seconds for the kill to take effect, then leaves
							// the loop whether or not the process has ended.
							process.WaitForExit(10000);
						}
					}
					catch (Exception e)
					{
						LOGGER.LogInformation("Error occured killing process [" + process.Id + "]. Message = " + e.ToString());
					}
					break;
				}
			}

			// Read process output
			if (!useShellExecute)
			{
				if (process.HasExited)
				{
					// The parameterless wait is called after the process has exited so that the
					// asynchronous readers deliver their remaining lines before the buffers are
					// read.
					process.WaitForExit();
				}
				output = output + outputReaderData[process].StandardOutput;
				error = error + outputReaderData[process].StandardError;
				// Removing the entry keeps the static dictionary from holding a reference to the
				// finished process.
				outputReaderData.Remove(process);
			}
			else
			{
				output = output + string.Empty;
				error = error + string.Empty;
			}

			// Clear data
			if (process.HasExited)
			{
				exitCode = process.ExitCode;
			}
			else
			{
				// Used when the process is still running after the timeout handling, because
				// ExitCode can only be read after the process has exited.
				exitCode = 31416;
			}

			// Debug info of process
			LOGGER.LogInformation("Finished installing external process. exitCode = " + exitCode + ", error = '" + error + "', output = '" + output);
			process.Dispose();
		}

		#region Collect process output helper methods
		/// <summary>
		/// Appends each non-blank stdout line plus a newline to the sender's buffer. Blank and
		/// whitespace-only lines are dropped, including the null Data that marks end of stream.
		/// </summary>
		private static void Process_OutputDataReceived(object sender, DataReceivedEventArgs theEvent)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(theEvent.Data))
				{
					// Do nothing
					return;
				}
				// If the sender has no entry, the lookup throws, and the catch logs the error
				// without ending the read.
				ProcessOutput processOutput = outputReaderData[sender as Process];
				processOutput.StandardOutput = processOutput.StandardOutput + theEvent.Data + Environment.NewLine;
			}
			catch (Exception e)
			{
				LOGGER.LogInformation("Error occured reading standard output from process. Error = " + e.ToString());
			}
		}

		/// <summary>
		/// Same as the stdout handler, but appends to the StandardError buffer.
		/// </summary>
		private static void Process_ErrorDataReceived(object sender, DataReceivedEventArgs theEvent)
		{
            try
            {
                if (string.IsNullOrWhiteSpace(theEvent.Data))
                {
                    // Do nothing
                    return;
                }
				ProcessOutput processOutput = outputReaderData[sender as Process];
				processOutput.StandardError = processOutput.StandardError + theEvent.Data + Environment.NewLine;
			}
			catch (Exception e)
			{
				LOGGER.LogInformation("Error occured reading standard error from process. Error = " + e.ToString());
			}
		}
		#endregion

		#region Process helper methods
		/// <summary>
		/// Reads the child's WMI record to get its parent id and creation date, and returns true
		/// when the chain of parents reaches parent. Any failure, such as a process that has
		/// exited, gives false.
		/// </summary>
		private static bool IsProcessChildOf(Process parent, Process child, int depth = 0)
		{
			try
			{
				string processPathPrefix = "Win32_Process.Handle='";
				ManagementObject childObject = new ManagementObject(processPathPrefix + child.Id + "'");
				try
				{
					// Get record of the child process
					childObject.Get();
					int parentProcessId = Convert.ToInt32(childObject["ParentProcessId"]);

					// Calculate creation DateTime objects for each
					DateTime childCreation = ManagementDateTimeConverter.ToDateTime(childObject["CreationDate"].ToString());
					try
					{
						// An exited parent makes this record unavailable, which the catch below
						// turns into false.
						ManagementObject parentObject = new ManagementObject("Win32_Process.Handle='" + parentProcessId + "'");
						try
						{
							DateTime parentCreation = ManagementDateTimeConverter.ToDateTime(parentObject["CreationDate"].ToString());

							// A parent created after its child means the process id was reused
							if (childCreation < parentCreation)
							{
								return false;
							}
						}
						finally
						{
							if (parentObject != null)
							{
								(parentObject as IDisposable).Dispose();
							}
						}
					}
					catch
					{
						return false;
					}

					Process realParent = Process.GetProcessById(parentProcessId);
					LOGGER.LogInformation("Parent of process = " + parentProcessId);

					// Calculate?
					if (realParent.Id == 0)
					{
						return false; // No
					}
					else if (Convert.ToString(childObject["Name"]).ToLower() == "explorer.exe" || Convert.ToString(childObject["Name"]).ToLower() == "explorerframe")
					{
						return false; // No
					}
					else if (child.ProcessName.Contains("msiexec") && child.StartTime > parent.StartTime)
					{
						// An msiexec process started after the installer counts as a descendant,
						// whatever its recorded parent is.
						return true; // Yes
					}
					else if (realParent.Id == parent.Id)
					{
						// Yes
						return true;
					}
					else
					{
						// The first call uses depth 0 and the recursion stops after depth 10, so
						// at most 11 levels of parents are checked before giving up.
						if (depth < 10)
						{
							return IsProcessChildOf(parent, realParent, depth + 1);
						}
						else
						{
							return false; // No
						}
						
					}
				}
				finally
				{
					if (childObject != null)
					{
						(childObject as IDisposable).Dispose();
					}
				}
			}
			catch
			{
				return false;
			}
		}
		#endregion
	}
}
