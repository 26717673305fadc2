using System;
using System.Data;
using System.IO;
using System.Diagnostics;

namespace CpNwFile
{
    class Program
    {
        static void Main(string[] args)
        {
            string strSource = "";                  // Source of Files
            string strTarget = "";                  // Target of Files
            string strPattern = "";                 // Search Pattern
            string strTSourceFile;                  // Temp Source File
            string strTTargetFile;                  // Temp Target File
            string strControlSwitches = "";         // Control Switches(optional)

            string[] arrFiles;                      // File List
            DataTable dt = null;
            DataRow dr;


            // Any failure in the search or the table setup ends the run with a single fatal
            // message.
            try
            {
                // Was a valid command line entered?


                if (!ValidCommandLine(ref strSource, ref strTarget, ref strPattern, ref strControlSwitches, args))
                {
                    return;
                }


                // Let us know what is going on
                Console.WriteLine("Searching for Files: " + strSource + "\\" + strPattern);


                // get a full list of all the files
                arrFiles = Directory.GetFiles(strSource, strPattern, SearchOption.AllDirectories);


                // Create a DataTable to house the Files found
                dt = new DataTable();
                dt.Columns.Add("File", typeof(string));
                dt.Columns.Add("DTStamp", typeof(DateTime));
                dt.Columns.Add("Version", typeof(Version));
            
                
                // now that we have the files,  assign initial values to the DataTable
                foreach (string sItem in arrFiles)
                {
                    dr = dt.NewRow();
                    dr["File"] = sItem;
                    dr["DTStamp"] = System.IO.File.GetLastWriteTime(sItem);
                    dr["Version"] = GetFileVersion(sItem);

                    dt.Rows.Add(dr);
                }


                // let us know the totals
                Console.WriteLine("Total Files Found: [" + dt.Rows.Count.ToString() + "]");


                // Allow user to possible use Version Number instead of Datetime stamp
                if (strControlSwitches.Contains("/V"))
                    dt.DefaultView.Sort = "Version Desc";
                else
                    dt.DefaultView.Sort = "DTStamp Desc";


                // start the loop
                foreach (DataRowView drv in dt.DefaultView)
                {
                    // The view yields files newest first, so the first copy that succeeds is the
                    // newest one, and the method then returns. A skip or a failed copy falls
                    // through to the next candidate.
                    strTSourceFile = drv["File"].ToString();
                    // The file keeps only its own name, whatever subfolder it came from. This
                    // relies on strTarget ending in "\". For example, "c:\Source\a\x.txt" with
                    // target "c:\Target\" becomes "c:\Target\x.txt".
                    strTTargetFile = strTarget + Path.GetFileName(strTSourceFile);

                    Console.WriteLine("Attempting to Copy [" + strTSourceFile + "] to [" + strTTargetFile + "]");

                    try
                    {
                        // Determine if we should not overwrite a newer file
                        if ((File.Exists(strTTargetFile)) && (strControlSwitches.Contains("/B")) && (!strControlSwitches.Contains("/V")) && (File.GetLastWriteTime(strTSourceFile) <= File.GetLastWriteTime(strTTargetFile)))
                        {
                            Console.WriteLine("File Skipped due to target having newer Date (/B switch)");
                        }
                        else if ((File.Exists(strTTargetFile)) && (strControlSwitches.Contains("/B")) && (strControlSwitches.Contains("/V")) && 
                                 (GetFileVersion(strTSourceFile).CompareTo(GetFileVersion(strTTargetFile)) <= 0))
                        {
                            Console.WriteLine("File Skipped due to target having newer Version (/B + /V switch)");
                        }
                        else
                        {
                            // Out with the old in with the new
                            if (File.Exists(strTTargetFile))
                            {
                                // Resetting the attributes first lets the overwrite succeed on a
                                // read-only target.
                                File.SetAttributes(strTTargetFile, FileAttributes.Normal);
                            }

                            // The third argument permits overwriting an existing target.
                            File.Copy(strTSourceFile, strTTargetFile, true);
                            Console.WriteLine("Successful");

                            // We should only copy over the newest file
                            return;
                        }
                    }
                    catch(Exception ex)
                    {
                        // An error on one file is reported, and the loop moves on to the
                        // next-newest match.
                        Console.WriteLine("WARNING-File Skipped due to: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("FATAL ERROR: " + ex.Message);
            }
            finally
            {
                // The finally block also runs after the early return on a successful copy.
                arrFiles = null;

                if (dt != null)
                {
                    dt.Dispose();
                    dt = null;
                }
            }
        }


        static Version GetFileVersion(string strFile)
        {
            // Versions compare part by part as numbers, so 1.10 is higher than 1.9
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(strFile);
            return new Version(fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart);
        }


        static bool ValidCommandLine(ref string strSource, ref string strTarget, ref string strSearchPattern, ref string strCommandSwitches, string[] args)
        {
            string strGuide = "";

            try
            {
                // Reset the outputs to their defaults
                strSource = "";
                strTarget = "";
                strSearchPattern = "";
                strCommandSwitches = "";


                // Were enough arguments supplied?
                if (args.Length < 2)
                {
                    // Show the usage guide
                    strGuide = "You must provide a valid Source Path\\Pattern and a Target Path." + Environment.NewLine;
                    strGuide = strGuide + "For example: " + Environment.NewLine;
                    strGuide = strGuide + "CpNwFile \"c:\\Source\\*.txt\" \"c:\\Target\"" + Environment.NewLine;
                    strGuide = strGuide + Environment.NewLine;
                    strGuide = strGuide + "You can append the following switches:" + Environment.NewLine;
                    strGuide = strGuide + "/B = Prevents a newer Target from being overwritten" + Environment.NewLine;
                    strGuide = strGuide + "/V = Uses the Files Version instead of its DateTime Stamp" + Environment.NewLine;
                    strGuide = strGuide + Environment.NewLine + "[Press any key to continue]";

                    Console.WriteLine(strGuide);
                    // Waiting for a key keeps the usage text visible when the console window would
                    // otherwise close.
                    Console.ReadKey(true);


                    return false;
                }


                // process the arguments
                strSource = args[0];
                strTarget = args[1];


                // Do we have a closing "\" for the Target Dir
                if (!strTarget.EndsWith("\\")) { strTarget = strTarget + "\\"; }


                // Separate out the Search Pattern
                strSearchPattern = strSource.Substring(strSource.LastIndexOf("\\") + 1);
                // A source argument without any "\" makes LastIndexOf return -1, so this Substring
                // throws. The catch below reports it and returns false.
                strSource = strSource.Substring(0,strSource.LastIndexOf("\\"));


                // loop and assign
                for (int intIndex = 2; intIndex < args.Length; intIndex++)
                {
                    // Switches are upper-cased and separated by spaces, so "/b" and "/B" both
                    // satisfy the Contains checks in Main.
                    strCommandSwitches = strCommandSwitches + args[intIndex].ToUpper() + " ";
                }



                // verify
                if (!Directory.Exists(strSource) || !Directory.Exists(strTarget))
                {
                    Console.WriteLine("ERROR: Source Path or Target Path does not exist");
                    Console.WriteLine("       Source = " + strSource);
                    Console.WriteLine("       Target = " + strTarget);
                    return false;
                }
                
                
                return true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("FATAL ERROR: " + ex.Message);
                return false;
            }
        }
    }
}
