// Stand-in for the FlexRayMM data manager, which can't be had here: it imports a FIBEX file into a tree of the clusters that a filter accepts.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using torneTec.FlexRayMM.DataManager.Interfaces;
using torneTec.FlexRayMM.MessageManager.Interfaces;

namespace torneTec.FlexRayMM.DataManager.Interfaces
{
	public interface IDataManager
	{
		IECUNetworkFileReader GetECUNetworkFileReader();
		IDataStructure GetECUNetworkData();
	}

	public interface IECUNetworkFileReader
	{
		IImportFilter CreateImportFilterCAN();
		void ImportECUNetwork(String fileName, String format, IImportFilter filter);
	}

	public interface IImportFilter
	{
		bool Accepts(String protocol);
	}

	public interface IDataStructure
	{
		String Name { get; }
		IDictionary<String, String> Values { get; }
		IList<IDataStructure> Children { get; }
	}
}

namespace torneTec.FlexRayMM.DataManager
{
	/// <summary>
	/// A node of the imported network: network, cluster, frame or signal.
	/// </summary>
	public class DataStructure : IDataStructure
	{
		public String Name { get; set; }
		public IDictionary<String, String> Values { get; } = new OrderedDictionary<String, String>();
		public IList<IDataStructure> Children { get; } = new List<IDataStructure>();
	}

	/// <summary>
	/// Accepts the clusters of one protocol.
	/// </summary>
	public class ImportFilter : IImportFilter
	{
		private String protocol;

		public ImportFilter(String protocol)
		{
			this.protocol = protocol;
		}

		public bool Accepts(String protocol)
		{
			return this.protocol == protocol;
		}
	}

	/// <summary>
	/// Imports a FIBEX file and holds the imported network.
	/// </summary>
	public class DataManager : IDataManager, IECUNetworkFileReader
	{
		private SendMessage sendMessage;
		private IDataStructure data;
		private XmlDocument doc;
		private XmlNamespaceManager ns;

		public DataManager(SendMessage sendMessage)
		{
			this.sendMessage = sendMessage;
		}

		public IECUNetworkFileReader GetECUNetworkFileReader()
		{
			return this;
		}

		public IDataStructure GetECUNetworkData()
		{
			return this.data;
		}

		public IImportFilter CreateImportFilterCAN()
		{
			return new ImportFilter("CAN");
		}

		public void ImportECUNetwork(String fileName, String format, IImportFilter filter)
		{
			this.doc = new XmlDocument();
			this.doc.Load(fileName);
			this.ns = new XmlNamespaceManager(this.doc.NameTable);
			this.ns.AddNamespace("fx", "http://www.asam.net/xml/fbx");
			this.ns.AddNamespace("ho", "http://www.asam.net/xml");
			DataStructure network = this.Add(null, "network", "name", this.Text(this.doc, "//fx:PROJECT/ho:SHORT-NAME"));
			foreach (XmlNode cluster in this.doc.SelectNodes("//fx:CLUSTER", this.ns))
			{
				String name = this.Text(cluster, "ho:SHORT-NAME");
				if (!filter.Accepts(this.Text(cluster, "fx:PROTOCOL")))
				{
					this.sendMessage(MessageIDList.GUI_MESSAGE, MessagePriority.INFO, MethodBase.GetCurrentMethod(), new Object[] { name, "left out." });
					continue;
				}
				DataStructure c = this.Add(network, "cluster", "name", name, "baudrate", this.Text(cluster, "fx:SPEED"));
				foreach (XmlNode channel in cluster.SelectNodes("fx:CHANNEL-REFS/fx:CHANNEL-REF", this.ns))
				{
					foreach (XmlNode triggering in this.Ref(channel, ".").SelectNodes("fx:FRAME-TRIGGERINGS/fx:FRAME-TRIGGERING", this.ns))
					{
						XmlNode frame = this.Ref(triggering, "fx:FRAME-REF");
						DataStructure f = this.Add(c, "frame", "name", this.Text(frame, "ho:SHORT-NAME"), "id", this.Text(triggering, "fx:IDENTIFIER/fx:IDENTIFIER-VALUE"), "dlc", this.Text(frame, "fx:BYTE-LENGTH"));
						foreach (XmlNode instance in frame.SelectNodes("fx:SIGNAL-INSTANCES/fx:SIGNAL-INSTANCE", this.ns))
						{
							XmlNode signal = this.Ref(instance, "fx:SIGNAL-REF");
							this.Add(f, "signal", "name", this.Text(signal, "ho:SHORT-NAME"), "startbit", this.Text(instance, "fx:BIT-POSITION"), "length", this.Text(this.Ref(signal, "fx:CODING-REF"), "ho:CODED-TYPE/ho:BIT-LENGTH"), "byteorder", this.Text(instance, "fx:IS-HIGH-LOW-BYTE-ORDER") == "true" ? "motorola" : "intel");
						}
					}
				}
			}
			this.data = network;
		}

		private String Text(XmlNode node, String path)
		{
			return node.SelectSingleNode(path, this.ns)?.InnerText;
		}

		// Finds the element that the ID-REF of the reference at path names.
		private XmlNode Ref(XmlNode node, String path)
		{
			return this.doc.SelectSingleNode("//*[@ID='" + node.SelectSingleNode(path + "/@ID-REF", this.ns).Value + "']");
		}

		private DataStructure Add(DataStructure parent, String name, params String[] values)
		{
			DataStructure node = new DataStructure { Name = name };
			for (int i = 0; i < values.Length; i += 2)
			{
				node.Values.Add(values[i], values[i + 1]);
			}
			parent?.Children.Add(node);
			return node;
		}
	}
}
