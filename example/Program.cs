/*
 * Maps the command-line arguments to one of the scan wizard windows and runs it as the WPF
 * application's main window. CreateWindow takes the command from the first argument, a folder from
 * the second, and double-sided mode from a third argument equal to "double". Main treats a null
 * window as a usage error. The offline command points the shared OfflineScan at the folder before
 * its wizard opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WSAScanWzd.PhotoViewer;
using WSBSystem;

namespace WSAScanWzd.Example
{
    /// <summary>
    /// Does the host's part and opens the scan window that the first argument names:
    /// import FOLDER | bulk FOLDER [double] | preview FOLDER [double] | calibrate | offline FOLDER
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            Window window = CreateWindow(args);
            // An unknown command, or bulk or preview without a folder, lands here, so the process
            // exits with 2 and no window opens.
            if (window == null)
            {
                Console.Error.WriteLine("usage: import FOLDER | bulk FOLDER [double] | preview FOLDER [double] | calibrate | offline FOLDER");
                return 2;
            }
            // Run blocks until the window closes, and WPF needs the single-threaded apartment that
            // STAThread gives Main.
            new Application().Run(window);
            return 0;
        }

        private static Window CreateWindow(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            string folder = args.Length > 1 ? args[1] : null;
            // The comparison is exact and case-sensitive: "bulk scans double" gives true, "bulk
            // scans Double" gives false.
            bool isDoubleSide = args.Length > 2 && args[2] == "double";
            switch (command)
            {
                case "import":
                    AvJob job = new AvJob();
                    job.ParseFolder2(folder);
                    return new AdfBulkScanWindow(new List<AvJob> { job }, null);
#pragma warning disable CS0612 // the host still opens the older bulk window
                case "bulk":
                    return folder == null ? null : new AdfBulkScanWindow(GetImages(folder), isDoubleSide, 0);
#pragma warning restore CS0612
                case "preview":
                    return folder == null ? null : new AdfPreviewWindow(GetImages(folder), isDoubleSide);
                case "calibrate":
                    return new WSCalibrateWZD();
                case "offline":
                    // With a null or missing folder, IsScannerReady is false and the offline
                    // scanner lists no images.
                    WSSystem.GetSystem().GetOffScan().DeviceFolder = folder;
                    return new WSOfflineScanWzd();
                default:
                    return null;
            }
        }

        /// <summary>The folder's images, sorted by path.</summary>
        private static string[] GetImages(string folder)
        {
            return new PhotoCollection(folder).Select(p => p.Path).ToArray();
        }
    }
}
