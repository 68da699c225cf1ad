// Stand-in for the host framework's communication wrapper, which is not part of this project.
// The relay is not rebuilt: the wrapper holds a simulated SPCD relay read from a relay file and
// runs parameter jobs on it one at a time on a background thread, like a serial link.
using System;
using System.Collections;
using System.IO;
using System.Threading;
using DRAVEVIO.PCM.PCMInterfaces.Communication;

namespace DRAVEVIO.PCM.Communication
{
	/// <summary>
	/// The host's link to one relay. Relay file lines: "Vnnn=value" sets a parameter,
	/// "refuse=N" refuses the first N jobs, every other non-empty line is a line of the recording:
	/// the information line first, then one data line a sample.
	/// </summary>
	public class PCMCommunicationWrapper
	{
		public PCMParameterJobReadyEvent PCMParameterJobReadyEventHandler = null;
		public PCMParameterJobStatusEvent PCMParameterJobStatusEventHandler = null;

		private Hashtable parameters = new Hashtable();
		private ArrayList recording = new ArrayList();
		private int refuse = 0;
		// Recording line served by V247/V248, and which of the two was read last.
		private int line = -1;
		private string lastRead = null;
		private Queue jobs = new Queue();

		public PCMCommunicationWrapper(string relayFile)
		{
			foreach(string text in File.ReadAllLines(relayFile))
			{
				string entry = text.Trim();
				int equals = entry.IndexOf('=');

				if(entry.StartsWith("refuse="))
				{
					this.refuse = int.Parse(entry.Substring(equals + 1));
				}
				else if(equals > 0)
				{
					this.parameters[entry.Substring(0, equals)] = entry.Substring(equals + 1);
				}
				else if(entry.Length != 0)
				{
					this.recording.Add(entry);
				}
			}
			Thread worker = new Thread(new ThreadStart(this.work));
			worker.IsBackground = true;
			worker.Start();
		}

		public void StartParameterReadJob(PCMParameterDescription[] parameters, ParameterJobControl control)
		{
			this.start(parameters, false);
		}

		public void StartParameterWriteJob(PCMParameterDescription[] parameters, ParameterJobControl control)
		{
			this.start(parameters, true);
		}

		/// <summary>
		/// Queues the job with the ready handler set now.
		/// </summary>
		private void start(PCMParameterDescription[] parameters, bool write)
		{
			lock(this.jobs)
			{
				this.jobs.Enqueue(new object[] { parameters, write, this.PCMParameterJobReadyEventHandler });
				Monitor.Pulse(this.jobs);
			}
		}

		private void work()
		{
			while(true)
			{
				object[] job;
				lock(this.jobs)
				{
					while(this.jobs.Count == 0)
					{
						Monitor.Wait(this.jobs);
					}
					job = (object[])this.jobs.Dequeue();
				}
				PCMParameterDescription[] parameters = (PCMParameterDescription[])job[0];
				ParameterJobStatus status = this.run(parameters, (bool)job[1]);
				if(job[2] != null)
				{
					((PCMParameterJobReadyEvent)job[2])(status, parameters);
				}
			}
		}

		private ParameterJobStatus run(PCMParameterDescription[] parameters, bool write)
		{
			if(this.refuse > 0)
			{
				this.refuse--;
				return ParameterJobStatus.NOACCESS;
			}
			foreach(PCMParameterDescription parameter in parameters)
			{
				if(write)
				{
					this.write(parameter.Name, parameter.Value);
				}
				else
				{
					parameter.Value = this.read(parameter.Name);
				}
			}
			return ParameterJobStatus.OK;
		}

		private string read(string name)
		{
			if(name == "V246")
			{
				return this.recording.Count > 0 ? "1" : "0";
			}
			if(name == "V247" || name == "V248")
			{
				if(name != this.lastRead)
				{
					this.line++;
					this.lastRead = name;
				}
				return this.line < this.recording.Count ? (string)this.recording[this.line] : "";
			}
			return this.parameters.ContainsKey(name) ? (string)this.parameters[name] : "";
		}

		/// <summary>
		/// V246 = 0 clears the recording, V246 = 2 restarts the readout; other writes set the parameter.
		/// </summary>
		private void write(string name, string value)
		{
			if(name == "V246" && value == "0")
			{
				this.recording.Clear();
			}
			else if(name == "V246" && value == "2")
			{
				this.line = -1;
				this.lastRead = null;
			}
			else
			{
				this.parameters[name] = value;
			}
		}
	}
}
