/*
 * Decides whether only the given public address answers pings, with none of the server addresses
 * configured for a local agent answering. The address comes in as the single argument. Up to four
 * server addresses or names are read from the agent's registry key and kept in IPs, and each one
 * is pinged through PingStatus. The program prints "True" or "False" and exits with 0. A wrong
 * argument count or a missing registry key prints an error and exits with 1.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IPDetector1
{
    class Program
    {
        /// <summary>
        /// Candidate hosts, trimmed and lower-cased, unique, and never equal to the public address.
        /// </summary>
        private List<string> IPs = new List<string>();
        /// <summary>
        /// Those candidates from IPs that answered a ping.
        /// </summary>
        private List<string> pingableIps = new List<string>();
        /// <summary>
        /// Set from Environment.Is64BitOperatingSystem; it decides which registry path Main opens.
        /// </summary>
        private bool gv_IsWoW64;
        private RegistryKey agentKey = null;
        string publicIP = string.Empty;

        private static bool PingStatus(string Ipaddress)
        {
            // An empty address names no host, so it is no reply.
            if (Ipaddress.Trim().Equals(string.Empty))
            {
                return false;
            }
            System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
            System.Net.NetworkInformation.PingReply Reply;
            try
            {
                // A timeout after 5000 ms returns a reply with a non-success status rather than
                // throwing, so it reaches the status check below.
                Reply = ping.Send(Ipaddress, 5000);
            }
            catch (System.Net.NetworkInformation.PingException)
            {
                return false;
            }
            catch (System.Net.Sockets.SocketException)
            {
                // Mono throws a failed host lookup unwrapped; it is no reply either.
                return false;
            }
            finally
            {
                ping.Dispose();
            }

            if (Reply != null)
                {
                    // Matches the status by its name text; only the Success status contains
                    // "success".
                    if (Reply.Status.ToString().ToLower().Contains("success"))
                    {
                        return true;
                    }
            }
            return false;
        }

        private static int Main(string[] args)
        {

            // Exactly one argument is accepted; zero or two or more fall through to the error
            // exit.
            if (args.Length == 1)
            {
                string tmpIP = string.Empty;
                Program program = new Program();
                program.publicIP = args[0];
                program.gv_IsWoW64 = Environment.Is64BitOperatingSystem;
                // On a 64-bit OS the key is read under WOW6432Node, the 32-bit view of the
                // registry.
                if (program.gv_IsWoW64)
                {
                    program.agentKey =
                        Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\ZenvaTix\DesktopCentral\DCAgent\ServerInfo", false);
                }
                else
                {
                    program.agentKey =
                        Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ZenvaTix\DesktopCentral\DCAgent\ServerInfo", false);
                }
                if (program.agentKey != null)
                {
                    try
                    {
                        // GetValue returns null for a missing value, so ToString throws and the
                        // empty catch skips that entry.
                        tmpIP = program.agentKey.GetValue("DCServerIPAddress").ToString();
                        if (!tmpIP.Trim().Equals(string.Empty) && !((program.publicIP.ToLower().Trim()).Equals(tmpIP.ToLower().Trim()))
                            && !program.IPs.Contains(tmpIP.ToLower().Trim()))
                        { program.IPs.Add(tmpIP.ToLower().Trim()); }
                    }
                    catch (Exception)
                    {

                    }
                    try
                    {
                        tmpIP = string.Empty;
                        tmpIP = program.agentKey.GetValue("DCServerSecIPAddress").ToString();
                        if (!tmpIP.Trim().Equals(string.Empty) && !((program.publicIP.ToLower().Trim()).Equals(tmpIP.ToLower().Trim()))
                            && !program.IPs.Contains(tmpIP.ToLower().Trim()))
                        { program.IPs.Add(tmpIP.ToLower().Trim()); }
                    }
                    catch (Exception) { }
                    try
                    {
                        tmpIP = string.Empty;
                        tmpIP = program.agentKey.GetValue("DCServerFlatName").ToString();
                        if (!tmpIP.Trim().Equals(string.Empty) && !((program.publicIP.ToLower().Trim()).Equals(tmpIP.ToLower().Trim()))
                            && !program.IPs.Contains(tmpIP.ToLower().Trim()))
                        { program.IPs.Add(tmpIP.ToLower().Trim()); }
                    }
                    catch (Exception) { }
                    try
                    {
                        tmpIP = string.Empty;
                        // If the server name equals the flat name, the duplicate check keeps only
                        // one copy.
                        tmpIP = program.agentKey.GetValue("DCServerName").ToString();
                        if (!tmpIP.Trim().Equals(string.Empty) && !((program.publicIP.ToLower().Trim()).Equals(tmpIP.ToLower().Trim()))
                            && !program.IPs.Contains(tmpIP.ToLower().Trim()))
                        { program.IPs.Add(tmpIP.ToLower().Trim()); }
                    }
                    catch (Exception) { }

                    // Pings run one after another, so each unreachable candidate can add up to
                    // five seconds.
                    foreach (string ip in program.IPs)
                    {
                        if (Program.PingStatus(ip))
                        {
                            program.pingableIps.Add(ip);
                        }
                    }

                    // This prints "True" even with no candidates at all, as long as the public
                    // address answers. An empty public address never answers, which gives "False".
                    if ((PingStatus(program.publicIP))  && (program.pingableIps.Count == 0))
                    {
                        Console.WriteLine("True");
                    }
                    else
                    {
                        Console.WriteLine("False");
                    }
                    // Both verdicts exit with 0, so a caller must read the printed text to learn
                    // the result.
                    return (0);
                }
                else
                {
                    Console.WriteLine("Error while fetching agent registry key..");
                    return (1);
                }
            }
            else
            {
                Console.WriteLine("Invalid Arguments....");
                return (1);
            }
        }
    }
}
