// Console start of the DR Control: does the host's part for one job on a relay file.
using System;
using System.Threading;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Communication;

namespace DRAVEVIO.PCM.DRCON.Example
{
	/// <summary>
	/// upload &lt;relay file&gt; &lt;save folder&gt; [recording name] | delete &lt;relay file&gt;
	/// </summary>
	public class Program
	{
		private static ManualResetEvent done = new ManualResetEvent(false);
		private static DRDispatcherSPCDxD5x dispatcher = new DRDispatcherSPCDxD5x();

		public static int Main(string[] args)
		{
			if(args.Length < 2 || (args[0] != "delete" && (args[0] != "upload" || args.Length < 3)))
			{
				Console.Error.WriteLine("usage: upload <relay file> <save folder> [recording name] | delete <relay file>");
				return 2;
			}
			DRState state = new DRState();
			state.CommunicationWrapper = new PCMCommunicationWrapper(args[1]);
			if(args[0] == "delete")
			{
				dispatcher.DeleteRecordings(state);
			}
			else
			{
				if(args.Length > 3)
				{
					dispatcher.RecordingName = args[3];
				}
				dispatcher.PCMDRJobReadyEventHandler = new PCMDRJobReadyEvent(ready);
				dispatcher.PCMDRJobStatusEventHandler = new PCMDRJobStatusEvent(status);
				dispatcher.PCMDRRecordingSavedEventHandler = new PCMDRRecordingSavedEvent(saved);
				Console.CancelKeyPress += new ConsoleCancelEventHandler(cancel);
				dispatcher.UploadIEDRecordings(state, args[2]);
				done.WaitOne();
			}

			// Reads V246 so the user sees whether the relay still holds a recording.
			PCMParameterDescription[] v246 = new PCMParameterDescription[] { new PCMParameterDescription("V246") };
			done.Reset();
			state.CommunicationWrapper.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(v246Ready);
			state.CommunicationWrapper.StartParameterReadJob(v246, ParameterJobControl.REMOTE);
			done.WaitOne();
			Console.WriteLine("V246 " + v246[0].Value);
			return 0;
		}

		private static void ready(DRJobStatus jobStatus)
		{
			Console.WriteLine("ready " + jobStatus);
			done.Set();
		}

		private static void status(DRJobStatus jobStatus)
		{
			Console.WriteLine("status " + jobStatus);
			done.Set();
		}

		private static void saved(DRJobStatus jobStatus)
		{
			Console.WriteLine("saved " + jobStatus);
		}

		private static void v246Ready(ParameterJobStatus jobStatus, PCMParameterDescription[] description)
		{
			done.Set();
		}

		private static void cancel(object sender, ConsoleCancelEventArgs e)
		{
			e.Cancel = true;
			dispatcher.CancelUploadOfRecordings();
		}
	}
}
