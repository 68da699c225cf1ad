// Stand-in for the host framework's exception and logging utilities, which are not part of
// this project: a tool message is written to standard error.
using System;

namespace DRAVEVIO.PCM.Utility.Logging
{
	/// <summary>
	/// Category of a tool message.
	/// </summary>
	public enum Category
	{
		Debug
	}
}

namespace DRAVEVIO.PCM.Utility.Exceptions
{
	/// <summary>
	/// A failure of the tool, reported to the host.
	/// </summary>
	public class PCMToolException : Exception
	{
		public PCMToolException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Making a message logs it with its category.
	/// </summary>
	public class PCMToolMessage
	{
		public PCMToolMessage(string text, DRAVEVIO.PCM.Utility.Logging.Category category)
		{
			Console.Error.WriteLine(category + ": " + text);
		}
	}
}
