/*
 * Turns a tree of named nodes into lines of a MATLAB-style structure named canmm, with one
 * assignment per key and value. It recurses depth-first through the children, then reports the
 * written path through the message manager passed in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using torneTec.FlexRayMM.DataManager.Interfaces;
using torneTec.FlexRayMM.MessageManager;
using torneTec.FlexRayMM.MessageManager.Interfaces;

namespace torneTec.fibex.canMMDataGenerator
{
	/// <summary>
	/// Writes the imported CAN data into an M-File as the structure canmm.
	/// </summary>
	public class CANMMDataGenerator
	{
		private MessageManager mm;

		public CANMMDataGenerator(MessageManager mm)
		{
			this.mm = mm;
		}

		public void CreateMFile(IDataStructure data, MessageManager mm, FileInfo mFile)
		{
			using (StreamWriter writer = mFile.CreateText())
			{
				this.Write(writer, "canmm", data);
			}
			mm.SendMessage(MessageIDList.GUI_MESSAGE, MessagePriority.INFO, MethodBase.GetCurrentMethod(), new Object[] { mFile.FullName, "created." });
		}

		private void Write(StreamWriter writer, String path, IDataStructure node)
		{
			foreach (KeyValuePair<String, String> value in node.Values)
			{
				// Values that parse as invariant-culture numbers stay bare; others are quoted with
				// inner quotes doubled, so it's becomes 'it''s'.
				bool isNumber = Double.TryParse(value.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
				writer.WriteLine("{0}.{1} = {2};", path, value.Key, isNumber ? value.Value : "'" + value.Value.Replace("'", "''") + "'");
			}
			Dictionary<String, int> count = new Dictionary<String, int>();
			foreach (IDataStructure child in node.Children)
			{
				// Siblings are counted per name from 1, so two frames become frame(1) and
				// frame(2), and a signal beside them starts at signal(1).
				count[child.Name] = count.GetValueOrDefault(child.Name) + 1;
				this.Write(writer, path + "." + child.Name + "(" + count[child.Name] + ")", child);
			}
		}
	}
}
