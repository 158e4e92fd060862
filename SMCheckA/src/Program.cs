/*
 * Checks whether this machine can host the bundled web site. It loads a System.Web type, builds a
 * Cassini server on port 9111 over the www folder beside the executable, then reads the ASP.NET
 * 4.0 registration under HKLM. Each failure prints a message and returns its own negative exit
 * code; success prints OK and returns 42.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using SiteMonitorE.Web;

namespace SMCheckA
{
    class Program
    {
        static Cassini.Server server;

        static int Main(string[] args)
        {
            try
            {
                Console.WriteLine("Checking ASP.NET 4.5");
                // Constructing an HtmlString forces System.Web to load; if that fails, the outer
                // catch returns -55.
                new System.Web.HtmlString("asdf");

                string SiteDir = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

                // Any exception from building the server also reaches the outer catch and returns
                // -55.
                server = new Cassini.Server(port: 9111, virtualPath: "/app", physicalPath: Path.Combine(SiteDir, "www"));
                Console.WriteLine("Cassini check ok");
                try
                {
                    RegistryKey rkHKLM = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\ASP.NET", false);
                    if (rkHKLM != null)
                    {
                        RegistryKey rkASPdot40 = rkHKLM.OpenSubKey("4.0.30319.0");
                        if (rkASPdot40 != null)
                        {
                            // Convert.ToString turns a missing value into an empty string, so an
                            // absent or blank DllFullPath both return -10.
                            if (string.IsNullOrWhiteSpace(Convert.ToString(rkASPdot40.GetValue("DllFullPath"))))
                            {
                                Console.WriteLine("No ASP.NET Dll registered");
                                return -10;
                            }
                            rkASPdot40.Dispose();
                        }
                        else
                        {
                            Console.WriteLine("No ASP.NET 4.0 registered");
                            return -11;
                        }

                        rkHKLM.Dispose();
                    }
                    else
                    {
                        Console.WriteLine("No ASP.NET");
                        return -12;
                    }
                }
                catch (Exception EReg)
                {
                    // Registry errors get -22 here, keeping them apart from the -55 of the outer
                    // catch.
                    Console.WriteLine("Registry Fail: " + EReg.Message);
                    return -22;
                }
            }
            catch (Exception E)
            {
                Console.WriteLine("Error: " + E.Message);
                return -55;
            }
            Console.WriteLine("OK");
            return 42;
        }
    }
}
