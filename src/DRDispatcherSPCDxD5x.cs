using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Threading;
using System.Globalization;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.Utility.Exceptions;

namespace DRAVEVIO.PCM.DRCON
{
	/// <summary>
	/// This class is an implementation of an library usable by the DR Control to hide the communication details
	/// between invocation of the library and the IED from the dr control.
	/// </summary>
	public class DRDispatcherSPCDxD5x : DRCommDispatcherBase
	{
		/// <summary>
		/// Millisecond and period fraction values arrive scaled by 1000.
		/// </summary>
		public const int SCALING_FACTOR = 1000;
		/// <summary>
		/// Samples per cycle; the sampling rate and trigger offset are built from it.
		/// </summary>
		public const int TASK_SAMPLES = 40;
		/// <summary>
		/// Number of analog words decodeData reads before the digital word, one for each analog channel.
		/// </summary>
		protected int analogChannelCount = 6;
		protected int cycleCount = 0;
		protected PCMParameterDescription currentParameter;
		// Signals used during read
		protected PCMParameterDescription pdV247, pdV248;
		protected PCMParameterDescription[] pdata;

		public DRDispatcherSPCDxD5x() : base()
		{
			this.pdV247 = new PCMParameterDescription("V247");
			this.pdV248 = new PCMParameterDescription("V248");
		}

		public override bool IsNumberOfRecordingsAvailable(DRState state)
		{
			return false;
		}

		public override int GetNumberOfRecordings(DRState state, ref bool boolPossiblyMore)
		{
			return 0;
		}

		public override DataTable GetAvailableRecordingsData(DRState state)
		{
			return null;
		}

		public override bool IsExecuteManualTrigPossible(DRState state)
		{
			return false;
		}

		public override void ExecuteManualTrig(DRState state)
		{
		}

		public override bool IsClearLEDsPossible(DRState state)
		{
			return false;
		}

		public override void ClearLEDs(DRState state)
		{
		}

		public override bool IsUploadIEDRecordingSubsetPossible(DRState state)
		{
			return false;
		}

		public override void UploadIEDRecordings(DRState state, string strSavePath)
		{
			this.State = state;
			this.RecordingPath = strSavePath;
			this.Upload();
		}

		public override void UploadIEDRecordings(DRState state, ArrayList alRecordingIds, string strSavePath)
		{
		}

		public override bool IsDeleteRecordingSubsetPossible(DRState state)
		{
			return false;
		}

		public override void DeleteRecordings(DRState state)
		{
			ArrayList idList = new ArrayList();
			idList.Add(1);
			this.State = state;
			this.DeleteRecordings(idList);
		}

		public override void DeleteRecordings(DRState state, ArrayList alRecordingIds)
		{
		}

		public override bool IsMapFileAvailable(DRState state)
		{
			return false;
		}

		public override string GetMapFile(DRState state)
		{
			return null;
		}

		/// <summary>
		/// Only a list holding exactly the single id 1 is acted on; any other list returns without
		/// work.
		/// </summary>
		public override void DeleteRecordings(ArrayList idList)
		{						
			if(idList.Count != 1 || (int)idList[0] != 1)
				return;

			// The ready and status handlers are cleared, so no completion is reported.
			this.pdata = new PCMParameterDescription[1];
			pdata[0] = new PCMParameterDescription("V246", "0");
			this.cw.PCMParameterJobReadyEventHandler = null;
			this.cw.PCMParameterJobStatusEventHandler = null;
			this.cw.StartParameterWriteJob(this.pdata, ParameterJobControl.REMOTE);			
		}

		protected virtual void defineChannels()
		{
			AnalogChannel al = new AnalogChannel();
			al.ChannelID = "IL1";
			al.ChannelNumber = 1;
			al.Unit = "A";
			al.ChannelMultiplier = 0.0014142; // OK this is the secondary current compensation factor for Dx
			comtrade.AddChannel(al);
			al = new AnalogChannel();
			al.ChannelID = "IL2";
			al.ChannelNumber = 2;
			al.Unit = "A";
			al.ChannelMultiplier = 0.0014142; // OK this is the secondary current compensation factor for Dx
			comtrade.AddChannel(al);
			al = new AnalogChannel();
			al.ChannelID = "IL3";
			al.ChannelNumber = 3;
			al.Unit = "A";
			al.ChannelMultiplier = 0.0014142; // OK this is the secondary current compensation factor for Dx
			comtrade.AddChannel(al);
			al = new AnalogChannel();
			al.ChannelID = "IL1'";
			al.ChannelNumber = 4;
			al.Unit = "A";
			al.ChannelMultiplier = 0.0014142; // OK this is the secondary current compensation factor for Dx
			comtrade.AddChannel(al);
			al = new AnalogChannel();
			al.ChannelID = "IL2'";
			al.ChannelNumber = 5;
			al.Unit = "A";
			al.ChannelMultiplier = 0.0014142; // OK this is the secondary current compensation factor for Dx
			comtrade.AddChannel(al);
			al = new AnalogChannel();
			al.ChannelID = "IL3'";
			al.ChannelNumber = 6;
			al.Unit = "A";
			al.ChannelMultiplier = 0.0014142; // OK this is the secondary current compensation factor for Dx
			comtrade.AddChannel(al);
			DigitalChannel dl = new DigitalChannel();
			dl.ChannelID = "BS1";
			dl.ChannelNumber = 1;
			comtrade.AddChannel(dl);
			dl = new DigitalChannel();
			dl.ChannelID = "BS2";
			dl.ChannelNumber = 2;
			comtrade.AddChannel(dl);
			dl = new DigitalChannel();
			dl.ChannelID = "BS3";
			dl.ChannelNumber = 3;
			comtrade.AddChannel(dl);
			dl = new DigitalChannel();
			dl.ChannelID = "BS4";
			dl.ChannelNumber = 4;
			comtrade.AddChannel(dl);
			dl = new DigitalChannel();
			dl.ChannelID = "BS5";
			dl.ChannelNumber = 5;
			comtrade.AddChannel(dl);
			dl = new DigitalChannel();
			dl.ChannelID = "BS INT1";
			dl.ChannelNumber = 6;
			comtrade.AddChannel(dl);
			dl = new DigitalChannel();
			dl.ChannelID = "BS INT2";
			dl.ChannelNumber = 7;
			comtrade.AddChannel(dl);
			dl = new DigitalChannel();
			dl.ChannelID = "BS INT3";
			dl.ChannelNumber = 8;
			comtrade.AddChannel(dl);
		}
		
		/// <summary>
		/// Decodes a 16 bit float: exponent is the top 5 bits, bit 10 is the sign, the low 10 bits
		/// are the mantissa, and the result is scaled by 1000 and rounded half away from zero.
		/// </summary>
		protected int convertSample(Int16 sample)
		{
			int exponent = (sample & 0xF800) >> 11;
			int signBit = (sample & 0x0400);
			int mantissa = (sample & 0x03FF);
			int retVal;
			double floatVal;

			if(signBit == 0)
			{
				// For example 0xC000 has exponent 24 and mantissa 0, giving 1 * 1 * 1000 + 0.5,
				// which truncates to 1000.
				floatVal = Math.Pow((double)2.0, (exponent-24)) * (1+(mantissa/1024.0)) * 1000;
				floatVal += 0.5;
			}
			else
			{
				// With the sign bit set the value is (-2 + m/1024) * 2^(e-24), so mantissa 0 gives
				// -2 times the scale.
				floatVal = Math.Pow((double)2.0, (exponent-24)) * (-2+(mantissa/1024.0)) * 1000;
				floatVal -= 0.5;
			}

			retVal = (int)floatVal;				
			return retVal;
		}

		/// <summary>
		/// Entry point of the upload chain. Each step starts a job whose ready callback begins the
		/// next one, so this returns before any data is read.
		/// </summary>
		public void Upload()
		{
			// A fresh COMTRADE object per upload keeps earlier channels and samples out of this
			// recording; a cancel of an earlier upload does not stop this one.
			this.stopRequest = false;
			this.comtrade = new COMTRADEData();
			this.comtrade.COMTRADEDataFileType = DataFileType.ASCIIFile;
			this.defineChannels();
			// The read loop starts with V247 and then alternates with V248.
			this.currentParameter = this.pdV247;
			this.readInformation();
		}

		protected void readInformation()
		{
			// The order here is fixed: readInformationReady reads V248, V180, V181, V246 and V245
			// by index 0 to 4.
			this.pdata = new PCMParameterDescription[5];
			this.pdata[0] = this.pdV248;
			this.pdata[1] = new PCMParameterDescription("V180");
			this.pdata[2] = new PCMParameterDescription("V181");
			this.pdata[3] = new PCMParameterDescription("V246");
			this.pdata[4] = new PCMParameterDescription("V245");
			this.cw.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(readInformationReady);
			this.cw.StartParameterReadJob(this.pdata, ParameterJobControl.REMOTE);			
		}

		protected void readInformationReady(ParameterJobStatus status, PCMParameterDescription[] data)
		{
			int PeriodNumerator, PeriodDenominator, TriggerCycleIndex, isTriggered;
			double samplesPerSecond;
			TimeStamp ts;

			// "status != DRAVEVIO.PCM.PCMInterfaces.Communication.PCMParameterJobReadyEvent.BUSY" does not work, BUSY attempts have to be ignored. 
			if(status != ParameterJobStatus.NOACCESS)
			{
				// Only a value of 1 for V246 means a recording is ready; any other value reports
				// RecorderNotTriggered and stops the chain.
				isTriggered = int.Parse((string)data[3].Value);

				if(isTriggered == 1)
				{
					// Got valid data
					this.decodeInformation((string)data[0].Value);
					PeriodNumerator = int.Parse((string)data[1].Value);
					PeriodDenominator = int.Parse((string)data[2].Value);
					// For example numerator 50 and denominator 0 give 40 * 50 = 2000 samples per
					// second.
					samplesPerSecond = TASK_SAMPLES * ((PeriodNumerator) + (PeriodDenominator/(double)SCALING_FACTOR));
					this.comtrade.AddSamplingRate(samplesPerSecond);
					ts = this.comtrade.TriggerPointTimeStamp.Clone();
					TriggerCycleIndex = int.Parse((string)data[4].Value);
					// Moves the data start back from the trigger by the trigger cycle count; e.g.
					// 5 cycles at 2000/s is 5 * 40 / 2000 = 0.1 s. The product is computed in int
					// before the division.
					ts.subtract((decimal)(TriggerCycleIndex * TASK_SAMPLES / samplesPerSecond));					
					this.comtrade.DataValueTimeStamp = ts;
					// set correct events
					this.cw.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(readReady);
					// start reading 
					this.pdata = new PCMParameterDescription[1];
					this.readParameter();
				}
				else
				{
					this.sendStatus(DRJobStatus.RecorderNotTriggered);
				}
			}
			else
			{
				// A NOACCESS result writes 2 to V246, waits 100 ms and then asks for the
				// information again. This repeats with no limit while access is refused.
				this.restartReading();
			}
		}

		protected void restartReading()
		{
			this.pdata = new PCMParameterDescription[1];
			this.pdata[0] = new PCMParameterDescription("V246", "2");
			this.cw.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(this.restartReadingReady);
			this.cw.StartParameterWriteJob(this.pdata, ParameterJobControl.REMOTE);
		}

		protected void restartReadingReady(ParameterJobStatus status, PCMParameterDescription[] data)
		{
			if(status != ParameterJobStatus.NOACCESS)
			{
				Thread.Sleep(100);
				this.readInformation() ;
			}					
			else
			{
				// A refused restart write is sent again, so the upload does not stop without an event.
				this.restartReading();
			}
		}

		protected void readParameter()
		{
			if(!this.stopRequest)
			{
				this.pdata[0] = this.currentParameter;
				this.cw.StartParameterReadJob(this.pdata, ParameterJobControl.REMOTE);
			}
			else
			{
				this.sendStatus(DRJobStatus.AbortedbyUser);
			}
		}

		protected void readReady(ParameterJobStatus status, PCMParameterDescription[] data)
		{
			// "status != DRAVEVIO.PCM.PCMInterfaces.Communication.PCMParameterJobReadyEvent.BUSY" does not work, BUSY attempts have to be ignored. 
			if(status != ParameterJobStatus.NOACCESS)
			{
				// The next parameter is switched before decoding, so each read alternates between
				// V247 and V248.
				if(this.currentParameter == this.pdV247)
				{
					this.currentParameter = this.pdV248;
				}
				else
				{
					this.currentParameter = this.pdV247;
				}

				// An empty value marks the end of the recording; the recording is then cleared and
				// the files are saved.
				if(data[0].Value != null && ((String)data[0].Value).Length != 0)
				{
					this.decodeData((String)data[0].Value);
				}
				else
				{
					this.removeRecording();
					return;
				}
			}

			// NOACCESS results do not toggle the parameter and so repeat the same read.
			this.readParameter();
		}

		protected void removeRecording()
		{			
			this.pdata[0] = new PCMParameterDescription("V246", "0");
			this.cw.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(this.removeRecordingReady);
			this.cw.StartParameterWriteJob(this.pdata, ParameterJobControl.REMOTE);
		}

		protected void removeRecordingReady(ParameterJobStatus status, PCMParameterDescription[] data)
		{
			// Saves whatever status the clear job returns, always as Completed.
			this.sendData(DRJobStatus.Completed);
		}

		protected void decodeInformation(string str)
		{
			string[] InformationData;
			TimeStamp ts;
			ushort StartedMask;
			int TriggingChannelD;
			ushort compareValue;
			int i;

			// Expects fields split by '-', ' ', '.' or ';': yy, month, day, hour, minute, second,
			// milliseconds, then a hex mask of started channels.
			InformationData = str.Split(new char []{'-',' ','.',';'});
			ts = new TimeStamp();
			ts.Year = 2000+int.Parse(InformationData[0]);
			ts.Month = int.Parse(InformationData[1]);
			ts.Day = int.Parse(InformationData[2]);
			ts.Hour = int.Parse(InformationData[3]);
			ts.Minutes = int.Parse(InformationData[4]);
			// For example 12 seconds and 345 ms give 12.345.
			ts.Seconds = int.Parse(InformationData[5]) + (decimal)int.Parse(InformationData[6]) / SCALING_FACTOR;
			StartedMask = ushort.Parse(InformationData[7], NumberStyles.HexNumber);
			compareValue = 0x0001;
			TriggingChannelD = -1;
			// The highest set bit wins; e.g. mask 0x0012 gives channel 4. A zero mask leaves the
			// triggering channel unchanged.
			for(i=0;i<16;i++)
			{
				if((compareValue & StartedMask) != 0)
				{
					TriggingChannelD = i;
				}
				compareValue = (ushort)(compareValue << 1);
			}

			if((TriggingChannelD != -1))
				this.comtrade.TriggeringChannelD = TriggingChannelD;

			this.comtrade.TriggerPointTimeStamp = ts;
		}

		protected void decodeData(string str)
		{
			StringBuilder DataOctetString = new StringBuilder(str);
			int wordPos;
            Int16 sample;
            int iVal, i;

			wordPos = 0;
			// Big-Endian, 2-bytes integers.
			for(i=1;i<=this.analogChannelCount;i++)
			{
				sample = Int16.Parse(DataOctetString.ToString(wordPos, 4), NumberStyles.HexNumber);
				iVal = this.convertSample(sample);
				this.comtrade.AddAnalogSample(i, iVal);
				wordPos = wordPos + 4;
			}

			// This should only be called with DigitalMask if the decicated input belongs to defined digital channels
			this.decodeDigitalSample((Int16)(Int16.Parse(DataOctetString.ToString(wordPos, 4), NumberStyles.HexNumber)));
			return;
		}
	}
}
