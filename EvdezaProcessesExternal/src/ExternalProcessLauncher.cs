/*
 * Starts an executable chosen by the subclass, with no window and with its output and error
 * redirected. It keeps a locked list of the processes it started and drops each one from that list
 * when its Exited event fires. GetNewProcess builds a process and hooks up the exit handler.
 * StartProcess then starts it, traces it and adds it to the list. GetProcessResponse blocks until
 * the process ends and traces what it printed, and GetNewProcessResponse chains all three.
 * KillRemainingProcesses, which the finalizer also runs, kills whatever is still listed;
 * subclasses supply only ProcessBinaryPath and may override GetStartInfo.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Evdeza.Processes.External
{
	//====================================================================================================
	/**
	 * Represents a launcher for an external process.
	 */
	public abstract class ExternalProcessLauncher
	{
		//--------------------------------------------------
		
		private readonly List<Process> m_LaunchedProcesses = new List<Process>();
		/// <summary>
		/// Banners 250 characters wide that frame each trace entry: the starred one opens and
		/// closes an entry, and the dashed one frames the output and error blocks inside it.
		/// </summary>
		private readonly string m_TraceSeparatorMain      = new string('*', 250);
		private readonly string m_TraceSeparatorSecondary = new string('-', 250);

		//--------------------------------------------------

		/**
		 * Gets the path of the process's binary.
		 */
		protected abstract string ProcessBinaryPath { get; }

		/**
		 * Gets whether the process's binary file was found on disk.
		 */
		public bool HasProcessBinaryFile => File.Exists(this.ProcessBinaryPath);

		/**
		 * Gets all the processes created by this instance (and that are still running).
		 */
		public ReadOnlyCollection<Process> LaunchedProcesses
		{
			get
			{
				// A copy taken under the lock, as the Exited handler changes the list on another thread.
				lock (this.m_LaunchedProcesses)
				{
					return new List<Process>(this.m_LaunchedProcesses).AsReadOnly();
				}
			}
		}

		//--------------------------------------------------

		private void Trace_LogProcessStart(Process pProcess)
		{
			// Reads Id, which exists only once the process has started, so StartProcess calls this
			// after Start; the entry is built first and written as a single message.
			Trace.WriteLine(new StringBuilder()
				.AppendLine(this.m_TraceSeparatorMain)
				.AppendLine(string.Format("Process started: {0}", pProcess.Id))
				.AppendLine("    FileName:  " + pProcess.StartInfo.FileName)
				.AppendLine("    Arguments: " + pProcess.StartInfo.Arguments)
				.Append(this.m_TraceSeparatorMain)
				.ToString());
		}

		private void Trace_LogProcessExit(Process pProcess)
		{
			Trace.WriteLine(new StringBuilder()
				.AppendLine(this.m_TraceSeparatorMain)
				.AppendLine(string.Format("Process exited: {0}", pProcess.Id))
				.Append(this.m_TraceSeparatorMain)
				.ToString());
		}

		private void Trace_LogProcessResponse(Process pProcess, ProcessResponse pResponse)
		{
			StringBuilder logBuilder = new StringBuilder()
				.AppendLine(this.m_TraceSeparatorMain)
				.AppendLine(string.Format("Got process response: {0}", pProcess.Id));

			// Empty streams are left out, so a process that printed nothing logs only its header
			// between the two banners.
			if (!string.IsNullOrEmpty(pResponse.Output))
			{
				logBuilder.AppendLine("Output:")
					.AppendLine(this.m_TraceSeparatorSecondary)
					.AppendLine(pResponse.Output)
					.AppendLine(this.m_TraceSeparatorSecondary);
			}

			if (!string.IsNullOrEmpty(pResponse.Error))
			{
				logBuilder.AppendLine("Error:")
					.AppendLine(this.m_TraceSeparatorSecondary)
					.AppendLine(pResponse.Error)
					.AppendLine(this.m_TraceSeparatorSecondary);
			}

			logBuilder.Append(this.m_TraceSeparatorMain);

			Trace.WriteLine(logBuilder.ToString());
		}

		//--------------------------------------------------

		/**
		 * Destructs a process launcher.
		 */
		~ExternalProcessLauncher()
		{
			// Whatever is still listed when the launcher is collected gets killed; processes that
			// already exited were taken out by Internal_ProcessExited.
			this.KillRemainingProcesses();
		}

		/**
		 * Opens a new console window which is set to the directory
		 * that the process binary is located in.
		 */
		public void OpenConsoleInDirectory()
		{
			// Start the shell with the option to stay open and add the "cd" command to set in the process binary directory.
			Process.Start(new ProcessStartInfo()
			{
				FileName        = "cmd",
				Arguments       = "/K \"cd /d " + Path.GetDirectoryName(this.ProcessBinaryPath) + "\"",
				UseShellExecute = true
			});
		}

		/// <summary>
		/// Exited handler wired up in GetNewProcess; it fires only because GetNewProcess also sets
		/// EnableRaisingEvents.
		/// </summary>
		private void Internal_ProcessExited(object pSender, EventArgs pArgs)
		{
			Process sender = (Process)pSender;
			this.Trace_LogProcessExit(sender);

			// Exited is raised on another thread, while StartProcess or KillRemainingProcesses may
			// be changing the list, so every access takes this same lock.
			lock (this.m_LaunchedProcesses)
			{
				// KillRemainingProcesses holds the lock while it kills and removes entries, so a
				// handler that was waiting on the lock may find its process already gone, and then
				// it changes nothing.
				if (this.m_LaunchedProcesses.Contains(sender))
				{
					this.m_LaunchedProcesses.Remove(sender);
				}
			}
		}

		/**
		 * Kills all processes created by this instance.
		 */
		public void KillRemainingProcesses()
		{
			lock (this.m_LaunchedProcesses)
			{
				// Each pass takes the first entry and removes it whether Kill succeeds or not, so
				// the loop always ends even for processes that already exited.
				while (this.m_LaunchedProcesses.Count > 0)
				{
					Process process = this.m_LaunchedProcesses[0];
					try
					{
						// Any exception from Kill is ignored, so one failure does not stop the
						// rest from being killed.
						process.Kill();
					}
					catch
					{
					}
					this.m_LaunchedProcesses.Remove(process);
				}
			}
		}

		/**
		 * Creates a new <see cref="ProcessStartInfo"/> object for the given arguments.
		 */
		protected virtual ProcessStartInfo GetStartInfo(string pArgs)
		{
			// Redirecting output and error requires UseShellExecute to be false; a null argument
			// string becomes empty.
			return new ProcessStartInfo()
			{
				CreateNoWindow = true,
				WindowStyle = ProcessWindowStyle.Hidden,
				
				FileName  = this.ProcessBinaryPath,
				Arguments = pArgs ?? string.Empty,
				
				UseShellExecute        = false,
				RedirectStandardOutput = true,
				RedirectStandardError  = true
			};
		}

		/**
		 * Creates a new <see cref="Process"/> object for the given arguments (without starting it).
		 */
		public Process GetNewProcess(string pArgs = null)
		{
			// Without EnableRaisingEvents the Exited event never fires, and the process would stay
			// in the launched list until it is killed.
			Process process = new Process()
			{
				EnableRaisingEvents = true,
				StartInfo           = this.GetStartInfo(pArgs)
			};
			process.Exited += this.Internal_ProcessExited;

			return process;
		}

		/**
		 * Starts the given process.
		 */
		public void StartProcess(Process pProcess)
		{
			// Start runs first, so a process that fails to start throws here and is neither traced
			// nor tracked.
			pProcess.Start();
			this.Trace_LogProcessStart(pProcess);

			lock (this.m_LaunchedProcesses)
			{
				this.m_LaunchedProcesses.Add(pProcess);
			}
			// A process that exited before it was listed may have run its Exited handler already,
			// so it is taken out here; HasExited runs outside the lock, as it may raise Exited.
			if (pProcess.HasExited)
			{
				lock (this.m_LaunchedProcesses)
				{
					this.m_LaunchedProcesses.Remove(pProcess);
				}
			}
		}

		/**
		 * Creates and starts a new process for the given arguments.
		 */
		public Process StartNewProcess(string pArgs = null)
		{
			Process process = this.GetNewProcess(pArgs);
			this.StartProcess(process);
			return process;
		}

		/**
		 * Gets the response of the given process when it exits.
		 */
		public ProcessResponse GetProcessResponse(Process pProcess)
		{
			// Read the redirected streams before waiting, so a full output buffer cannot block the process.
			ProcessResponse response = new ProcessResponse(pProcess);
			// The response constructor has already read both streams to their end; WaitForExit
			// still runs so that the exit is complete before the response is traced.
			if (!pProcess.HasExited)
			{
				pProcess.WaitForExit();
			}
			this.Trace_LogProcessResponse(pProcess, response);
			return response;
		}

		/**
		 * Creates and starts a new process for the given arguments and returns its response when it exits.
		 */
		public ProcessResponse GetNewProcessResponse(string pArgs = null)
		{
			// Blocks the caller until the process exits, which is why the screen sharing and live
			// logcat methods call StartNewProcess instead. The process is released once answered.
			using (Process process = this.StartNewProcess(pArgs))
			{
				return this.GetProcessResponse(process);
			}
		}

		//--------------------------------------------------
	}
}
