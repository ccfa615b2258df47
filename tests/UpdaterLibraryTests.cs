/*
 * Runs Updater.RunInstaller with /bin/sh in a temporary folder. Checks that %WORKING_DIR% in the
 * arguments becomes the working directory, that the command runs there, and that standard output,
 * standard error and the exit code come back.
 */
using System;
using System.IO;
using LoggerLibrary;
using UpdaterLibrary;
using Xunit;

namespace Tests
{
    public class UpdaterLibraryTests
    {
        readonly Logger logger = new Logger("UpdaterLibraryTests", false, LoggerTests.Account(10));
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "UpdaterLibraryTests")).FullName;

        [Fact]
        public void RunsInTheWorkingDirectoryWithItInTheArguments_CapturesOutput()
        {
            // Two lines, both the folder: first the echo of the replaced placeholder, then pwd.
            Updater.RunInstaller("/bin/sh", "-c 'echo %WORKING_DIR%; pwd'", dir, false, out string error, out string output, out int exitCode, logger);

            Assert.Equal(dir + Environment.NewLine + dir + Environment.NewLine, output);
            Assert.Equal("", error);
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void AFailingCommandsExitCodeAndStandardError()
        {
            // The text goes only to standard error, and exit 3 comes back as exitCode.
            Updater.RunInstaller("/bin/sh", "-c 'echo failed >&2; exit 3'", dir, false, out string error, out string output, out int exitCode, logger);

            Assert.Equal("failed" + Environment.NewLine, error);
            Assert.Equal("", output);
            Assert.Equal(3, exitCode);
        }
    }
}
