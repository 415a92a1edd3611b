/*
 * Runs the console program in-process and checks its trimmed output and exit code. It loads the
 * program's assembly by name and invokes its entry point with the given arguments. Most tests
 * first reset a fixed HKLM agent key so that it holds one chosen value or is absent. The program
 * reads that key to print its verdict.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace IPDetector1.Tests
{
    public class ProgramTests
    {
        private const string AgentKey = @"SOFTWARE\WOW6432Node\ZenvaTix\DesktopCentral\DCAgent\ServerInfo";

        static ProgramTests()
        {
            // Mono's registry is file-based; a fresh root keeps the tests off any real one.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", root);
        }

        private static void WriteAgentKey(string valueName, string value)
        {
            // Deleting the whole subtree first, without throwing if it is absent, clears values
            // left by earlier tests. A null name leaves the key missing.
            Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
            if (valueName != null)
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(AgentKey))
                {
                    key.SetValue(valueName, value);
                }
            }
        }

        private static (string Output, int ExitCode) Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The entry point must return int. Wrapping args in an object array passes it as
                // the single string-array parameter instead of spreading it.
                int exitCode = (int)Assembly.Load("IPDetector1").EntryPoint.Invoke(null, new object[] { args });
                return (output.ToString().Trim(), exitCode);
            }
            finally
            {
                // Restoring in finally keeps later tests on the real console even when the invoked
                // program throws.
                Console.SetOut(console);
            }
        }

        [Fact]
        public void PrintsTrueWhenThePublicAddressRepliesAndNoServerResolves()
        {
            WriteAgentKey("DCServerName", "dcserver.invalid");

            Assert.Equal(("True", 0), Run("127.0.0.1"));
        }

        [Theory]
        [InlineData("DCServerIPAddress", "127.0.0.2", "127.0.0.1", "False")]
        [InlineData("DCServerSecIPAddress", " LocalHost ", "localhost", "True")]
        [InlineData("DCServerFlatName", "dcserver.invalid", "public.invalid", "False")]
        public void VerdictRules(string valueName, string value, string publicAddress, string verdict)
        {
            WriteAgentKey(valueName, value);

            Assert.Equal((verdict, 0), Run(publicAddress));
        }

        [Fact]
        public void MissingAgentKeyIsAnError()
        {
            WriteAgentKey(null, null);

            Assert.Equal(("Error while fetching agent registry key..", 1), Run("127.0.0.1"));
        }

        [Theory]
        [InlineData()]
        [InlineData("127.0.0.1", "127.0.0.2")]
        public void WrongArgumentCountIsAnError(params string[] args)
        {
            Assert.Equal(("Invalid Arguments....", 1), Run(args));
        }
    }
}
