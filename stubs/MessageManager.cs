// Stand-in for the FlexRayMM message manager, which can't be had here.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using torneTec.FlexRayMM.MessageManager.Interfaces;

namespace torneTec.FlexRayMM.MessageManager.Interfaces
{
	public enum MessageIDList { GUI_MESSAGE }
	public enum MessagePriority { INFO, ERROR }
	public delegate void SendMessage(MessageIDList id, MessagePriority priority, MethodBase source, Object[] parameters);
}

namespace torneTec.FlexRayMM.MessageManager
{
	/// <summary>
	/// Writes messages onto the console and into a Log-File of limited size.
	/// </summary>
	public class MessageManager
	{
		private String logFileName;
		private int logFileSize;

		public MessageManager(String logFileName, int logFileSize)
		{
			this.logFileName = logFileName;
			this.logFileSize = logFileSize;
		}

		public void SendMessage(MessageIDList id, MessagePriority priority, MethodBase source, Object[] parameters)
		{
			String line = DateTime.Now.ToString("s") + " " + priority + " " + source?.DeclaringType?.Name + "." + source?.Name + ": " + String.Join(" ", parameters) + Environment.NewLine;
			Console.Write(line);
			FileInfo log = new FileInfo(this.logFileName);
			if (log.Exists && log.Length + Encoding.UTF8.GetByteCount(line) > this.logFileSize)
			{
				log.Delete();
			}
			File.AppendAllText(this.logFileName, line);
		}
	}
}
