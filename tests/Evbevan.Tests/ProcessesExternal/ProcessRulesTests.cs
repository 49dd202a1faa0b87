/*
 * Tests the process layer without headsets: parsing adb device lines and battery output, the error
 * rules of ProcessResponse, reading large output from a process without blocking, whether the
 * binary is present, and the -s serial prefix. Two small ExternalProcessLauncher subclasses supply
 * only a binary path, one missing and one the POSIX shell, so the base class's launching code runs
 * directly.
 */
using System;
using System.Threading.Tasks;
using Evdeza.Processes.External;
using Evdeza.Processes.External.ADB;
using Xunit;

namespace Evbevan.Tests.ProcessesExternal
{
    public class ProcessRulesTests
    {
        private class MissingBinaryLauncher : ExternalProcessLauncher
        {
            protected override string ProcessBinaryPath => "ExternalProcesses/missing.exe";
        }

        private class ShellLauncher : ExternalProcessLauncher
        {
            protected override string ProcessBinaryPath => "/bin/sh";
        }

        [Theory]
        [InlineData("List of devices attached")]
        [InlineData(null)]
        public void GetFromAdbDeviceLine_DropsLinesThatAreNoDevice(string pLine)
        {
            // The adb devices header line and a null line both yield no device.
            Assert.Null(AdbDevice.GetFromAdbDeviceLine(pLine));
        }

        [Theory]
        [InlineData("PA1\tunauthorized transport_id:2", AdbDeviceState.Unauthorized)]
        [InlineData("PA1\toffline transport_id:3", AdbDeviceState.Offline)]
        [InlineData("PA1   no device", AdbDeviceState.NoDevice)]
        public void GetFromAdbDeviceLine_ReadsTheStateOfHeadsetsThatAreNotReady(string pLine, AdbDeviceState pState)
        {
            // Tab or space separators, trailing transport fields and the two-word "no device"
            // state are all read, and the three absent fields come back as empty strings.
            AdbDevice device = AdbDevice.GetFromAdbDeviceLine(pLine);

            Assert.Equal(new AdbDevice("PA1", pState, string.Empty, string.Empty, string.Empty), device);
        }

        [Fact]
        public void GetFromAdbShellCommandOutput_MissingValuesReadAsZero()
        {
            // A non-numeric level and a missing temperature read as 0 rather than failing, and
            // empty output gives no status at all.
            AdbDeviceBatteryStatus status = AdbDeviceBatteryStatus.GetFromAdbShellCommandOutput("  AC powered: true\n  level: full\n");

            Assert.Equal(0, status.Level);
            Assert.Equal(0, status.Temperature);
            Assert.True(status.IsCharging);
            Assert.Null(AdbDeviceBatteryStatus.GetFromAdbShellCommandOutput(string.Empty));
        }

        [Fact]
        public void ProcessResponse_AnyErrorTextIsAnError()
        {
            // Any error text makes a response an error, and ThrowIfError then throws a plain
            // Exception carrying that text.
            ProcessResponse ok = new ProcessResponse("Success", null);
            ProcessResponse failed = new ProcessResponse(null, "Failure [DELETE_FAILED]");

            Assert.False(ok.IsError);
            ok.ThrowIfError();
            Assert.Equal("Failure [DELETE_FAILED]", Assert.Throws<Exception>(() => failed.ThrowIfError()).Message);
            // ErrorContains is case-sensitive by default; true makes it ignore case.
            Assert.True(failed.ErrorContains("delete_failed", true));
            Assert.False(failed.ErrorContains("delete_failed"));
            // An empty search string does not match, even against non-empty output.
            Assert.False(ok.OutputContains(string.Empty));
        }

        [Fact]
        public void GetNewProcessResponse_ReadsAnErrorStreamLargerThanThePipe()
        {
            ShellLauncher shell = new ShellLauncher();
            // 200000 bytes of error text exceed a pipe buffer, so both streams must be drained
            // while the process runs; the ten-second wait turns a hang into a test failure.
            Task<ProcessResponse> run = Task.Run(() => shell.GetNewProcessResponse("-c \"yes error 2>/dev/null | head -c 200000 >&2; echo done\""));

            Assert.True(run.Wait(10000));
            Assert.Equal("done", run.Result.Output.Trim());
            Assert.Equal(200000, run.Result.Error.Length);
            // The finished process has been removed from LaunchedProcesses.
            Assert.Empty(shell.LaunchedProcesses);
        }

        [Fact]
        public void HasProcessBinaryFile_TellsWhetherTheBinaryIsThere()
        {
            Assert.True(new AdbProcessLauncher().HasProcessBinaryFile);
            Assert.False(new MissingBinaryLauncher().HasProcessBinaryFile);
        }

        [Fact]
        public void GetCommandForDevice_NoSerialLeavesTheChoiceToAdb()
        {
            AdbProcessLauncher adb = new AdbProcessLauncher();

            Assert.Equal("-s PA1 reboot", adb.GetCommandForDevice(new AdbDevice("PA1", AdbDeviceState.Device, null, null, null), "reboot"));
            // A null device drops the -s option, so adb chooses the device itself.
            Assert.Equal("reboot", adb.GetCommandForDevice(null, "reboot"));
        }
    }
}
