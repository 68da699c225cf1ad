using System;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Data;
using System.Collections;
using System.Globalization;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.PCMInterfaces.Communication;

namespace DRAVEVIO.PCM.DRCON
{
	/// <summary>
	/// Stores all states of the DR Control for Menu Item invocation 
	/// to be passed as a parameter in the Actions methods
	/// </summary>
	public class DRState
	{
		private PCMCommunicationWrapper cw = null;
		private DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso = null;
		
		public DRState()
		{
			
		}

		/// <summary>
		/// Stores all details on the current IED
		/// </summary>
		public PCMCommunicationWrapper CommunicationWrapper
		{
			set
			{
				cw = value;
			}
			get
			{
				return cw;
			}
		}

		/// <summary>
		/// Stores the information on the current IED in the Navigator Structure for 
		/// reading the associated recordings
		/// </summary>
		public DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject NavigatorStructureObject
		{
			get
			{
				return nso;
			}

			set
			{
				nso = value;
			}
		}
	}

	/// <summary>
	/// This library is a collection of abstract base classes for DR Control
	/// enabled tools. The principle is that the communication with the IEDs
	/// may differ between different IED types. By subclassing these abstract
	/// base classes, the tool may have tools that are specific for different
	/// IEDs, but look the same for the tool that uses the subclass and hides
	/// the communication details from it.
	/// The communication with the IED is hidden in these abstract functions in the public DRCommDispatcherBase class:
	/// - IsNumberOfRecordingsAvailable
	/// - GetNumberOfRecordings
	/// - GetAvailableRecordingsData
	/// - IsExecuteManualTrigPossible
	/// - ExecuteManualTrig
	/// - IsClearLEDsPossible 
	/// - ClearLEDs
	/// - IsUploadIEDRecordingSubsetPossible
	/// - UploadIEDRecordings
	/// - IsDeleteRecordingSubsetPossible
	/// - DeleteRecordings
	/// - IsMapFileAvailable
	/// - GetMapFile
	/// </summary>
	public abstract class DRCommDispatcherBase
	{
		protected PCMCommunicationWrapper cw = null;
		public PCMDRJobReadyEvent PCMDRJobReadyEventHandler = null;
		public PCMDRJobStatusEvent PCMDRJobStatusEventHandler = null;
		public PCMDRRecordingSavedEvent PCMDRRecordingSavedEventHandler = null;

		protected const int RETRY_COUNT = 3;
		protected const int TIMEOUT_VALUE = 10000;
			
		/// <summary>
		/// COMTRADE File for data
		/// </summary>
		protected COMTRADEData comtrade;
		protected DRState state;
		protected ManualResetEvent singleShotEvent = null;
		protected volatile bool stopRequest;
		protected string softwareName;
		protected string softwareVersion;
	
		/// <summary>
		/// Recording name, PCM-format
		/// </summary>
		protected string recordingName;

		/// <summary>
		/// Path to save recordings
		/// </summary>
		protected string recordingPath;

		/// <summary>
		/// Relay internal recording ID
		/// </summary>
		protected string activeRecordID;

		protected volatile PCMParameterDescription[] jobDesc;
		protected volatile ParameterJobStatus jobStatus;
		private bool saveSucceeded = false;
		
		public DRCommDispatcherBase()
		{
			comtrade = new COMTRADEData();
			comtrade.COMTRADEDataFileType = DataFileType.ASCIIFile;
			this.singleShotEvent = new ManualResetEvent(false);
			this.stopRequest = false;
		}

		public abstract bool IsNumberOfRecordingsAvailable(DRState state);

		public abstract int GetNumberOfRecordings(DRState state, ref bool boolPossiblyMore);

		public abstract DataTable GetAvailableRecordingsData(DRState state);

		public abstract bool IsExecuteManualTrigPossible(DRState state);

		public abstract void ExecuteManualTrig(DRState state);

		public abstract bool IsClearLEDsPossible(DRState state);

		public abstract void ClearLEDs(DRState state);

		public abstract bool IsUploadIEDRecordingSubsetPossible(DRState state);

		public abstract void UploadIEDRecordings(DRState state, string strSavePath);

		public abstract void UploadIEDRecordings(DRState state, ArrayList alRecordingIds, string strSavePath);

		public abstract bool IsDeleteRecordingSubsetPossible(DRState state);

		public abstract void DeleteRecordings(DRState state);

		public abstract void DeleteRecordings(DRState state, ArrayList alRecordingIds);

		public abstract bool IsMapFileAvailable(DRState state);

		public abstract string GetMapFile(DRState state);

		public DRState State
		{
			set
			{
				state = value;
				cw = value.CommunicationWrapper;
			}
			get
			{
				return state;
			}
		}

		public string ActiveRecordID
		{
			set
			{
				activeRecordID = value;
			}
			get
			{
				return activeRecordID;
			}
		}

		public String SoftwareVersion
		{
			set
			{
				softwareVersion = value;
			}
		}

		public String SoftwareName
		{
			set
			{
				softwareName = value;
			}
		}

		public String RecordingName
		{
			set
			{
				// Names longer than 8 characters are cut to their first 8, so two names sharing
				// that prefix end up writing the same files.
				if(value.Length > 8)
				{
					recordingName = value.Substring(0,8);
				}
				else
				{
					recordingName = value;
				}	
			}			
		}

		public String RecordingPath
		{
			set
			{
				recordingPath = value;
			}			
		}
	
		public void CancelUploadOfRecordings()
		{
			this.stopRequest = true;
		}

		public virtual void DeleteRecordings(ArrayList idList)
		{			
		}
	
		/// <summary>
		/// Saves the files first and then raises the ready event, so a listener sees the files
		/// already on disk for the status it receives.
		/// </summary>
		protected void sendData(DRJobStatus status)
		{
			saveData(status);
			sendReadyEvent(status);
			// The saved event fires only when the status is Completed and the three files were
			// written; the flag is reset afterwards so the next job starts from false.
			if(saveSucceeded && status == DRJobStatus.Completed)
			{
				if(PCMDRRecordingSavedEventHandler != null)
				{
					PCMDRRecordingSavedEventHandler(DRJobStatus.Completed);
				}
			}
			saveSucceeded = false;
		}

		protected void saveData(DRJobStatus status)
		{
			DRAVEVIO.PCM.PCMInterfaces.Communication.PCMFileDescription dataFile, configFile, infoFile;			 
			string basePath, recordingNameCandidate;
			string finalFileName = null;
			DateTime now;
			int j;

			// Set the number serapartor to be used in COMTRADE parsin as "."
			CultureInfo Ci = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
			Ci.NumberFormat.NumberDecimalSeparator = ".";
			System.Threading.Thread.CurrentThread.CurrentCulture = Ci;
						
			new PCMToolMessage("Save entered, getting files", DRAVEVIO.PCM.Utility.Logging.Category.Debug);
			dataFile = comtrade.getDataFile();
			configFile = comtrade.getConfigFile();
			infoFile = comtrade.GetInfoFile();

			if((dataFile != null) && (configFile != null) && (infoFile !=null))
				new PCMToolMessage("Got all files", DRAVEVIO.PCM.Utility.Logging.Category.Debug);
			else
				new PCMToolMessage("One of the files was null", DRAVEVIO.PCM.Utility.Logging.Category.Debug);

			// Create the recording file name			
			// if no file name is specified on save, default is current date plus a counter like "04112101.dat"
			if((recordingPath == null) || (recordingPath == "")) 
			{
				recordingPath = Directory.GetCurrentDirectory();				
			}
			
			if((recordingName == null) || (recordingName == ""))
			{
				now = DateTime.Now;
				// Default name is yymmdd plus a two digit counter, e.g. 5 March 2024 gives
				// "240305" and the first free name "24030501".
				basePath = (now.Year%100).ToString("00") + now.Month.ToString("00") + now.Day.ToString("00");
				// Only 01 to 99 are tried; if all 99 .dat files already exist the files keep
				// whatever names they had.
				for(j=1;j<100;j++)
				{
					recordingNameCandidate = basePath + j.ToString("00") ;						
					// Only the .dat file is checked, so a leftover .cfg or .inf with the same stem
					// is overwritten.
					if(!File.Exists(Path.Combine(recordingPath, recordingNameCandidate + ".dat")))
					{
						finalFileName = recordingNameCandidate;
						break;
					}
				}
				// If a free name was found, set it to all files (data,config,inf).
				if(finalFileName != null)
				{					
					dataFile.Name = finalFileName + ".dat";
					configFile.Name = finalFileName + ".cfg";
					infoFile.Name = finalFileName + ".inf";
				}
			}
			// else: we have specified a filename, set to all files (data,config,inf).
			else
			{
				dataFile.Name = recordingName + ".dat";
				configFile.Name = recordingName + ".cfg";
				infoFile.Name = recordingName + ".inf";
			}

			// create the directory if it does not exist					
			try
			{							
				if(!Directory.Exists(recordingPath))
					Directory.CreateDirectory(recordingPath); 							 					
			}
			catch(Exception ex)
			{
				// Only the message is kept, so the original exception type and stack are lost.
				throw new PCMToolException(ex.Message);
			}
			
			try
			{		
				new PCMToolMessage("Now calling save for the file: " + Path.Combine(recordingPath, dataFile.Name), DRAVEVIO.PCM.Utility.Logging.Category.Debug);
				dataFile.Save(Path.Combine(recordingPath,dataFile.Name));				
				configFile.Save(Path.Combine(recordingPath,configFile.Name));
				infoFile.Save(Path.Combine(recordingPath,infoFile.Name));
				// A failure in any of the three saves leaves the flag false, and earlier files of
				// the set may already be on disk.
				saveSucceeded = true;
			}
			catch(Exception ex)
			{
				new PCMToolMessage("Failed in save!!!"+ ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Debug);
				saveSucceeded = false;
			}			
		}
		
		protected void sendReadyEvent(DRJobStatus status)
		{
			if(PCMDRJobReadyEventHandler != null)
			{
				PCMDRJobReadyEventHandler(status);
			}
		}

		protected void sendStatus(DRJobStatus status)
		{
			if(PCMDRJobStatusEventHandler != null)
			{
				PCMDRJobStatusEventHandler(status);
			}
		}

		/// <summary>
		/// Ignores BUSY results and wakes the waiter on any final status.
		/// </summary>
		protected void readReady(DRAVEVIO.PCM.PCMInterfaces.Communication.ParameterJobStatus status, DRAVEVIO.PCM.PCMInterfaces.Communication.PCMParameterDescription[] description)
		{
			if(status != DRAVEVIO.PCM.PCMInterfaces.Communication.ParameterJobStatus.BUSY)
			{   
				this.jobStatus = status;
				this.jobDesc = description;
				singleShotEvent.Set();
			}
		}

		/// <summary>
		/// Reacts only to BUSY results, the opposite case to readReady, so each callback wakes the
		/// waiter for its own kind of status.
		/// </summary>
		protected void readStatusReady(DRAVEVIO.PCM.PCMInterfaces.Communication.ParameterJobStatus status, DRAVEVIO.PCM.PCMInterfaces.Communication.PCMParameterDescription[] description, int index, int totalCount)
		{
			if(status == DRAVEVIO.PCM.PCMInterfaces.Communication.ParameterJobStatus.BUSY)
			{   
				this.jobStatus = status;
				this.jobDesc = description;
				singleShotEvent.Set();
			}
		}

		/// <summary>
		/// Bit i of the word is channel i, least significant bit first; e.g. 0x0005 with 8 channels
		/// gives 1,0,1,0,0,0,0,0. Bits above the digital channel count are ignored.
		/// </summary>
		protected virtual void decodeDigitalSample(int dSample)
		{
			int compareValue = 0x0001;
			int i;

			for(i = 0; i < comtrade.DigitalChannelCount; i++)
			{
				if((dSample & compareValue) != 0)
				{
					comtrade.AddDigitalSample(i, 1);
				}
				else
				{
					comtrade.AddDigitalSample(i, 0);
				}	

				compareValue = compareValue << 1;
			}
		}

		public string Protocol
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Empty body; does nothing.
		/// </summary>
		public void Tester()
		{
		}
	};
}
