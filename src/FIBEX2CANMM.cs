using System;
using System.IO;
using System.Reflection;
using torneTec.FlexRayMM.MessageManager;
using torneTec.FlexRayMM.MessageManager.Interfaces;
using torneTec.FlexRayMM.DataManager;
using torneTec.FlexRayMM.DataManager.Interfaces;
using torneTec.fibex.canMMDataGenerator;

namespace torneTec.fibex.fibex2canmm
{
	/// <summary>
	/// Converts the CAN data of a FIBEX file into an M-File.
	/// </summary>
	public class FIBEX2CANMM
	{
		private torneTec.FlexRayMM.MessageManager.MessageManager mm = null;
        private IDataManager dm = null;
        private CANMMDataGenerator dataGenerator = null;
        private String logFileName = "FIBEX2CANMM.log";
        private int logFileSize = 1048576; // 1024*1024 = 1 MB

		/// <summary>
		/// The main method. This operates on a commandline parameters:
		/// - the name of the FIBEX file, the XML has to be completly formated.
		/// - the name of the M-File to create.
		/// - optionally the name of the Log-File.
		/// - optionally the size of the Log-File in bytes.
		/// </summary>
		/// <param name="args"></param>
		[STAThread]
		static int Main(string[] args)
		{
			if (args.Length >= 2) 
            {
                FIBEX2CANMM converter = new FIBEX2CANMM();
                String fbxName = args[0];
                if (fbxName.LastIndexOf(".") != -1)
                {
                    // The log file defaults to the FIBEX name with its last extension swapped,
                    // e.g. "net.xml" becomes "net.log"; with no dot the field's default name
                    // stays.
                    converter.logFileName = fbxName.Remove(fbxName.LastIndexOf(".")) + ".log";
                }
                if (args.Length >= 3)
                {
                    // An explicit third argument always overrides the name derived from the FIBEX
                    // file.
                    converter.logFileName = args[2];
                }
                if (args.Length == 4)
                {
                    try
                    {
                        // Convert.ToInt32 throws on non-numeric or out-of-range text; the default
                        // of 1048576 bytes is then kept and the run continues.
                        converter.logFileSize = Convert.ToInt32(args[3]);
                    }
                    catch (Exception)
                    {
                        System.Console.WriteLine("Warning: Argument 4 (Log-File size) must be an integer value. Using default Log-Size!");
                    }
                }
                else if (args.Length > 4)
                {
                    System.Console.WriteLine("Error: No more than 4 arguments must be provided! These are:");
                    System.Console.WriteLine("       1. The FIBEX File to import,");
                    System.Console.WriteLine("       2. the M-File to create,");
                    System.Console.WriteLine("       3. the Log-File");
                    System.Console.WriteLine("       4. and the Log-File size in bytes.");
                    return 1;
                }
				try 
                {
                    converter.run(args[0], args[1]);
                }
				catch (Exception e) 
                {
                    System.Console.WriteLine(e.Message);
                    System.Console.WriteLine(e.StackTrace);
                   // Exit codes: 0 after run returns, 1 for wrong argument counts, 2 when run
                   // throws.
                   return 2;
                }
			}
			else
			{
                System.Console.WriteLine("Error: At least 2 arguments must be provided! These are:");
                System.Console.WriteLine("       1. The FIBEX File to import,");
                System.Console.WriteLine("       2. the M-File to create,");
                System.Console.WriteLine("       3. the Log-File");
                System.Console.WriteLine("       4. and the Log-File size in bytes.");
                return 1;
			}
            return 0;
        }

        /// <summary>
        /// Startup method of the FIBEX to M-File converter.
        /// </summary>
        /// <param name="fbxFile">FIBEX-File to import.</param>
        /// <param name="mFile">The M-File to create.</param>
        public void run(String fbxFile, String mFile)
        {
            // The message manager must exist first: the data manager and the generator both take
            // it and report through it.
            this.mm = new torneTec.FlexRayMM.MessageManager.MessageManager(this.logFileName, this.logFileSize);
			// The data manager gets only a SendMessage delegate bound to this message manager, not
			// the manager itself.
			this.dm = new torneTec.FlexRayMM.DataManager.DataManager(new SendMessage(this.mm.SendMessage));
            this.dataGenerator = new CANMMDataGenerator(this.mm);

			// Start the import of the FIBEX File.
            DateTime start = DateTime.Now;
            IDataStructure data = this.ImportFIBEX(fbxFile);

            // A null result means the import failed and was already reported; no M-file is
            // written, and run throws so that Main exits with 2.
            if (data == null)
            {
                mm.SendMessage(MessageIDList.GUI_MESSAGE, MessagePriority.ERROR, MethodBase.GetCurrentMethod(), new Object[] { "No Data imported!" });
                throw new Exception("No Data imported!");
           }

            DateTime end = DateTime.Now;
            TimeSpan diff = end-start;
            System.Console.WriteLine("The import of FIBEX took {0},{1:000} Seconds.", diff.Seconds, diff.Milliseconds);
            start = DateTime.Now;
            this.dataGenerator.CreateMFile(data, this.mm, new System.IO.FileInfo(mFile));
            end = DateTime.Now;
            diff = end-start;
            System.Console.WriteLine("The export to M-File took {0},{1:000} Seconds.", diff.Seconds, diff.Milliseconds);
        }

        /// <summary>
        /// Starts the import of a FIBEX-File.
        /// </summary>
        /// <param name="fileName">The FIBEX-File to import.</param>
        private IDataStructure ImportFIBEX(String fileName)
        {
            IECUNetworkFileReader reader = this.dm.GetECUNetworkFileReader();
            IImportFilter importFilter;
            try 
            {
                // The CAN import filter keeps only the CAN data of the network.
                importFilter = reader.CreateImportFilterCAN();
                reader.ImportECUNetwork(fileName, "FIBEX", importFilter);
            } 
            catch (Exception e) 
            {
                // Import errors are reported with the failing file name and turned into a null
                // result instead of propagating to Main.
                this.mm.SendMessage(MessageIDList.GUI_MESSAGE, MessagePriority.ERROR, e.TargetSite, new Object[] {fileName});
                return null;
            }
            // The imported network is read back from the data manager, not returned by the reader.
            return this.dm.GetECUNetworkData();
        }
	}    
}
