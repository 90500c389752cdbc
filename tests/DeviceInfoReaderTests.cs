using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Configuration.Tests
{
    public class DeviceInfoReaderTests
    {
        // What the readers should pick from stubs/machine.ini. The device id reads nothing while
        // DecodeString stands in.
        private const string DeviceId = "", BiosSerial = "PF1ABCDE", ProcessorId = "BFEBFBFF000906EA";

        static DeviceInfoReaderTests()
        {
            // The readers cache for the life of the process: the machine is set before any compose.
            Environment.SetEnvironmentVariable("WMI_DATA", Path.Combine(AppContext.BaseDirectory, "machine.ini"));
        }

        private static string Group(string text, int first, int second)
        {
            byte[] digest = MD5.HashData(Encoding.UTF8.GetBytes(text));
            return digest[first].ToString() + digest[second].ToString();
        }

        private static string Close(string value)
        {
            return value + Group(value, 1, 9);
        }

        private static string Expected(params string[] readings)
        {
            return Close(string.Concat(readings.Select(reading => Group(reading, 3, 11))));
        }

        [Fact]
        public void ComposeFirstValueTakesTheBoardSerialWithoutHyphens()
        {
            Assert.Equal(Expected(DeviceId, BiosSerial, ProcessorId, "BSN123456"), DeviceInfoReader.ComposeFirstValue(true, true, true, true));
        }

        [Fact]
        public void ComposeSecondValueTakesTheBoardSerialAsItIs()
        {
            Assert.Equal(Expected(DeviceId, BiosSerial, ProcessorId, "BSN-12-34-56"), DeviceInfoReader.ComposeSecondValue(true, true, true, true));
        }

        [Fact]
        public void SwitchedOffReadingsHashTheTextSoFar()
        {
            string off = "";
            off += Group(off, 15, 7);
            off += Group(off, 2, 14);
            off += Group(off, 1, 9);
            Assert.Equal(Close(off), DeviceInfoReader.ComposeFirstValue(false, false, false, false));
            Assert.Equal(Close(off), DeviceInfoReader.ComposeSecondValue(false, false, false, false));

            string mixed = Group(DeviceId, 3, 11);
            mixed += Group(mixed, 15, 7);
            mixed += Group(ProcessorId, 3, 11);
            mixed += Group(mixed, 1, 9);
            Assert.Equal(Close(mixed), DeviceInfoReader.ComposeFirstValue(true, false, true, false));
            Assert.Equal(DeviceInfoReader.ComposeFirstValue(true, true, true, false), DeviceInfoReader.ComposeSecondValue(true, true, true, false));
        }

        [Fact]
        public void ReaderRulesOnASecondMachine()
        {
            // The readers cache per process, so the example runs this machine in a process of its own.
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll")) { RedirectStandardOutput = true };
            start.Environment["WMI_DATA"] = Path.Combine(AppContext.BaseDirectory, "rules.ini");
            using Process example = Process.Start(start);
            string[] lines = example.StandardOutput.ReadToEnd().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            example.WaitForExit();

            // The BIOS row has no serial; the row with a blank UniqueId is skipped for the next
            // processor's own serial; a board serial starting with "3" ends the search for that
            // clock speed only.
            Assert.Equal(new[]
            {
                Expected(DeviceId, "NoBoardSerial", "178BFBFF00A20F12", "CPU-SERIAL-1"),
                Expected(DeviceId, "NoBoardSerial", "178BFBFF00A20F12", "BOARD-3200"),
            }, lines);
        }
    }
}
