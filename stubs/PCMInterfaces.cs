// Stand-in for the host framework's interfaces, which are not part of this project:
// only the types and members that the DR Control library and its example use.
using System;
using System.IO;

namespace DRAVEVIO.PCM.PCMInterfaces
{
	/// <summary>
	/// An object of the host's navigator structure; the DR Control only holds it.
	/// </summary>
	public interface IPCMNavigatorStructureObject
	{
	}
}

namespace DRAVEVIO.PCM.PCMInterfaces.Communication
{
	/// <summary>
	/// Result of a parameter job.
	/// </summary>
	public enum ParameterJobStatus
	{
		OK,
		BUSY,
		NOACCESS
	}

	/// <summary>
	/// How a parameter job reaches the relay.
	/// </summary>
	public enum ParameterJobControl
	{
		REMOTE
	}

	/// <summary>
	/// Result of a DR Control job, handed to the host.
	/// </summary>
	public enum DRJobStatus
	{
		Completed,
		RecorderNotTriggered,
		AbortedbyUser
	}

	public delegate void PCMParameterJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description);
	public delegate void PCMParameterJobStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int index, int totalCount);
	public delegate void PCMDRJobReadyEvent(DRJobStatus status);
	public delegate void PCMDRJobStatusEvent(DRJobStatus status);
	public delegate void PCMDRRecordingSavedEvent(DRJobStatus status);

	/// <summary>
	/// One relay parameter of a parameter job: its name and the value read or to be written.
	/// </summary>
	public class PCMParameterDescription
	{
		private string name;
		private string value;

		public PCMParameterDescription(string name)
		{
			this.name = name;
		}

		public PCMParameterDescription(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public string Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}
	}

	/// <summary>
	/// A file's name and text, written to disk by Save.
	/// </summary>
	public class PCMFileDescription
	{
		private string name;
		private string text;

		public PCMFileDescription(string text)
		{
			this.text = text;
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public void Save(string path)
		{
			File.WriteAllText(path, this.text);
		}
	}
}
