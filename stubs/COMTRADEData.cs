// Stand-in for the host framework's COMTRADE writer, which is not part of this project: it
// collects channels and samples and hands out the .cfg, .dat and .inf files of IEEE
// C37.111-1999 in ASCII.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using DRAVEVIO.PCM.PCMInterfaces.Communication;

namespace DRAVEVIO.PCM.Communication
{
	/// <summary>
	/// Format of the COMTRADE data file.
	/// </summary>
	public enum DataFileType
	{
		ASCIIFile
	}

	/// <summary>
	/// A date and time with the seconds' fraction.
	/// </summary>
	public class TimeStamp
	{
		private int year, month, day, hour, minutes;
		private decimal seconds;

		public int Year
		{
			get
			{
				return this.year;
			}
			set
			{
				this.year = value;
			}
		}

		public int Month
		{
			get
			{
				return this.month;
			}
			set
			{
				this.month = value;
			}
		}

		public int Day
		{
			get
			{
				return this.day;
			}
			set
			{
				this.day = value;
			}
		}

		public int Hour
		{
			get
			{
				return this.hour;
			}
			set
			{
				this.hour = value;
			}
		}

		public int Minutes
		{
			get
			{
				return this.minutes;
			}
			set
			{
				this.minutes = value;
			}
		}

		public decimal Seconds
		{
			get
			{
				return this.seconds;
			}
			set
			{
				this.seconds = value;
			}
		}

		public TimeStamp Clone()
		{
			return (TimeStamp)this.MemberwiseClone();
		}

		/// <summary>
		/// Moves the time back by the given seconds, borrowing from minutes, hours and days.
		/// </summary>
		public void subtract(decimal seconds)
		{
			decimal left = this.seconds - seconds;
			int borrowed = (int)Math.Floor(left / 60);
			DateTime time = new DateTime(this.year, this.month, this.day, this.hour, this.minutes, 0).AddMinutes(borrowed);
			this.seconds = left - borrowed * 60;
			this.year = time.Year;
			this.month = time.Month;
			this.day = time.Day;
			this.hour = time.Hour;
			this.minutes = time.Minute;
		}
	}

	/// <summary>
	/// An analog channel of a recording.
	/// </summary>
	public class AnalogChannel
	{
		private string channelID;
		private int channelNumber;
		private string unit;
		private double channelMultiplier;

		public string ChannelID
		{
			get
			{
				return this.channelID;
			}
			set
			{
				this.channelID = value;
			}
		}

		public int ChannelNumber
		{
			get
			{
				return this.channelNumber;
			}
			set
			{
				this.channelNumber = value;
			}
		}

		public string Unit
		{
			get
			{
				return this.unit;
			}
			set
			{
				this.unit = value;
			}
		}

		public double ChannelMultiplier
		{
			get
			{
				return this.channelMultiplier;
			}
			set
			{
				this.channelMultiplier = value;
			}
		}
	}

	/// <summary>
	/// A digital (status) channel of a recording.
	/// </summary>
	public class DigitalChannel
	{
		private string channelID;
		private int channelNumber;

		public string ChannelID
		{
			get
			{
				return this.channelID;
			}
			set
			{
				this.channelID = value;
			}
		}

		public int ChannelNumber
		{
			get
			{
				return this.channelNumber;
			}
			set
			{
				this.channelNumber = value;
			}
		}
	}

	/// <summary>
	/// One recording: its channels, their samples, the sampling rate and the times.
	/// </summary>
	public class COMTRADEData
	{
		private DataFileType dataFileType;
		private ArrayList analogChannels = new ArrayList();
		private ArrayList digitalChannels = new ArrayList();
		// One ArrayList of int samples for each channel, in the order the channels were added.
		private ArrayList analogSamples = new ArrayList();
		private ArrayList digitalSamples = new ArrayList();
		private double samplingRate;
		private TimeStamp triggerPoint, firstSample;
		private int triggeringChannelD = -1;

		public DataFileType COMTRADEDataFileType
		{
			get
			{
				return this.dataFileType;
			}
			set
			{
				this.dataFileType = value;
			}
		}

		public int DigitalChannelCount
		{
			get
			{
				return this.digitalChannels.Count;
			}
		}

		public TimeStamp TriggerPointTimeStamp
		{
			get
			{
				return this.triggerPoint;
			}
			set
			{
				this.triggerPoint = value;
			}
		}

		/// <summary>
		/// Time of the first sample.
		/// </summary>
		public TimeStamp DataValueTimeStamp
		{
			set
			{
				this.firstSample = value;
			}
		}

		/// <summary>
		/// 0-based index of the digital channel that triggered the recording.
		/// </summary>
		public int TriggeringChannelD
		{
			set
			{
				this.triggeringChannelD = value;
			}
		}

		public void AddChannel(AnalogChannel channel)
		{
			this.analogChannels.Add(channel);
			this.analogSamples.Add(new ArrayList());
		}

		public void AddChannel(DigitalChannel channel)
		{
			this.digitalChannels.Add(channel);
			this.digitalSamples.Add(new ArrayList());
		}

		/// <summary>
		/// Adds a sample to the analog channel with the given 1-based number.
		/// </summary>
		public void AddAnalogSample(int channelNumber, int value)
		{
			((ArrayList)this.analogSamples[channelNumber - 1]).Add(value);
		}

		/// <summary>
		/// Adds a sample to the digital channel with the given 0-based index.
		/// </summary>
		public void AddDigitalSample(int channelIndex, int value)
		{
			((ArrayList)this.digitalSamples[channelIndex]).Add(value);
		}

		public void AddSamplingRate(double samplesPerSecond)
		{
			this.samplingRate = samplesPerSecond;
		}

		public PCMFileDescription getConfigFile()
		{
			StringBuilder cfg = new StringBuilder();
			int i;

			cfg.Append(",,1999\r\n");
			cfg.Append(this.analogChannels.Count + this.digitalChannels.Count).Append(',').Append(this.analogChannels.Count).Append("A,").Append(this.digitalChannels.Count).Append("D\r\n");
			for(i = 0; i < this.analogChannels.Count; i++)
			{
				AnalogChannel analog = (AnalogChannel)this.analogChannels[i];
				cfg.Append(analog.ChannelNumber).Append(',').Append(analog.ChannelID).Append(",,,").Append(analog.Unit).Append(',');
				cfg.Append(analog.ChannelMultiplier.ToString(CultureInfo.InvariantCulture)).Append(",0,0,-99999,99998,1,1,P\r\n");
			}
			for(i = 0; i < this.digitalChannels.Count; i++)
			{
				DigitalChannel digital = (DigitalChannel)this.digitalChannels[i];
				cfg.Append(digital.ChannelNumber).Append(',').Append(digital.ChannelID).Append(",,,0\r\n");
			}
			cfg.Append("50\r\n1\r\n");
			cfg.Append(this.samplingRate.ToString(CultureInfo.InvariantCulture)).Append(',').Append(this.sampleCount()).Append("\r\n");
			cfg.Append(format(this.firstSample)).Append("\r\n");
			cfg.Append(format(this.triggerPoint)).Append("\r\nASCII\r\n1\r\n");
			return new PCMFileDescription(cfg.ToString());
		}

		/// <summary>
		/// One row a sample: number, time in microseconds from the first sample, the analog and
		/// then the digital values; a channel without a sample at that row has an empty field.
		/// </summary>
		public PCMFileDescription getDataFile()
		{
			StringBuilder dat = new StringBuilder();
			int count = this.sampleCount();
			int row, i;

			for(row = 0; row < count; row++)
			{
				dat.Append(row + 1).Append(',').Append(Math.Round(row * 1000000.0 / this.samplingRate).ToString(CultureInfo.InvariantCulture));
				for(i = 0; i < this.analogSamples.Count + this.digitalSamples.Count; i++)
				{
					ArrayList samples = (ArrayList)(i < this.analogSamples.Count ? this.analogSamples[i] : this.digitalSamples[i - this.analogSamples.Count]);
					dat.Append(',');
					if(row < samples.Count)
					{
						dat.Append(((int)samples[row]).ToString(CultureInfo.InvariantCulture));
					}
				}
				dat.Append("\r\n");
			}
			return new PCMFileDescription(dat.ToString());
		}

		public PCMFileDescription GetInfoFile()
		{
			string inf = "[Public Record_Information]\r\n";

			if(this.triggeringChannelD >= 0 && this.triggeringChannelD < this.digitalChannels.Count)
			{
				inf += "Record_Information=Trigger," + ((DigitalChannel)this.digitalChannels[this.triggeringChannelD]).ChannelID + "\r\n";
			}
			return new PCMFileDescription(inf);
		}

		/// <summary>
		/// Number of samples of the longest channel.
		/// </summary>
		private int sampleCount()
		{
			int count = 0;

			foreach(ArrayList samples in this.analogSamples)
			{
				count = Math.Max(count, samples.Count);
			}
			foreach(ArrayList samples in this.digitalSamples)
			{
				count = Math.Max(count, samples.Count);
			}
			return count;
		}

		/// <summary>
		/// dd/mm/yyyy,hh:mm:ss.ffffff
		/// </summary>
		private static string format(TimeStamp time)
		{
			return time.Day.ToString("00") + "/" + time.Month.ToString("00") + "/" + time.Year.ToString("0000") + "," + time.Hour.ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00.000000", CultureInfo.InvariantCulture);
		}
	}
}
