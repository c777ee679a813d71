/*
 * Runs every GLog entry point inside a second AppDomain whose base path is set up as a program's,
 * then reads the files it leaves in the 日志 folder to check line format, size-based restarts,
 * read-only handling, concurrency and skipped inputs. WriteLog and RecordException files carry
 * today's yyyyMMdd prefix, while WriteLog2 writes an undated Log.txt. Each test starts from a
 * missing folder, so files exist only if GLog creates them or Fill seeds them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace EVMETOR.GLog.Tests
{
    public class GLogTests
    {
        /// <summary>
        /// Every entry starts with a millisecond timestamp and a tab, for example "2024-01-02
        /// 03:04:05.678\t".
        /// </summary>
        const string Stamp = @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\t";
        static readonly string Base = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        static readonly string Dir = Path.Combine(Base, "日志");
        // A program's ApplicationBase ends with a separator and xunit's domain's does not, so the
        // calls run in a domain set up as a program's.
        static readonly AppDomain Program = AppDomain.CreateDomain("Program", null,
            new AppDomainSetup { ApplicationBase = Base.TrimEnd('/', '\\') + Path.DirectorySeparatorChar });

        /// <summary>
        /// xunit builds a new instance per test, so this deletion gives each test an empty start.
        /// </summary>
        public GLogTests()
        {
            if (Directory.Exists(Dir)) { Directory.Delete(Dir, true); }
        }

        /// <summary>
        /// Matches the dated names GLog uses, such as "20240102Log.log".
        /// </summary>
        static string Day(string name)
        {
            return Path.Combine(Dir, DateTime.Now.ToString("yyyyMMdd") + name);
        }

        static void Call(CrossAppDomainDelegate call)
        {
            Program.DoCallBack(call);
        }

        /// <summary>
        /// Creates the file at an exact size, with the new bytes read back as zero, so a test can
        /// put a log right at or just under a restart limit.
        /// </summary>
        static void Fill(string path, long length)
        {
            Directory.CreateDirectory(Dir);
            using (var f = File.Create(path)) { f.SetLength(length); }
        }

        [Fact]
        public void WriteLogAppendsStampedCrLfLines()
        {
            Call(() => GLog.WriteLog("first"));
            Call(() => GLog.WriteLog("second"));
            string[] lines = File.ReadAllText(Day("Log.log")).Split(new[] { "\r\n" }, StringSplitOptions.None);
            // Both lines end in CRLF, so splitting leaves a trailing empty third element.
            Assert.Equal(3, lines.Length);
            Assert.Matches(Stamp + "first$", lines[0]);
            Assert.Matches(Stamp + "second$", lines[1]);
            Assert.Equal("", lines[2]);
        }

        [Fact]
        public void WriteLogRestartsAtFiveMegabytes()
        {
            // 5242880 bytes is exactly 5 MiB, and at that size the file is restarted, so only
            // "fresh" remains.
            Fill(Day("Log.log"), 5242880);
            Call(() => GLog.WriteLog("fresh"));
            Assert.Matches(Stamp + "fresh\r\n$", File.ReadAllText(Day("Log.log")));

            // One byte below the limit, the padding is kept and the entry is appended; index
            // 5242878 is the last padding byte, so it must still be zero.
            Fill(Day("Log.log"), 5242879);
            Call(() => GLog.WriteLog("kept"));
            byte[] data = File.ReadAllBytes(Day("Log.log"));
            Assert.True(data.Length > 5242879);
            Assert.Equal(0, data[5242878]);
        }

        [Fact]
        public void ReadOnlyFilesAreResetAndWritten()
        {
            string[] paths = { Day("Log.log"), Day("Error.log"), Path.Combine(Dir, "Log.txt") };
            foreach (string path in paths)
            {
                Fill(path, 0);
                File.SetAttributes(path, FileAttributes.ReadOnly);
            }
            Call(() => GLog.WriteLog("a"));
            Call(() => GLog.RecordException(new Exception("b")));
            Call(() => GLog.WriteLog2("c"));
            foreach (string path in paths)
            {
                // GLog clears the read-only flag on all three log files before writing to them.
                Assert.Equal(FileAttributes.Normal, File.GetAttributes(path));
                Assert.Matches(Stamp, File.ReadAllText(path));
            }
        }

        [Fact]
        public void ConcurrentWriteLogKeepsEveryEntryWhole()
        {
            // 200 parallel entries of over 2000 characters each; any interleaving would break the
            // pattern, and a distinct message count of 200 shows that none was lost or duplicated.
            Call(() => Parallel.For(0, 200, i => GLog.WriteLog(i + new string('x', 2000))));
            string[] lines = File.ReadAllLines(Day("Log.log"));
            Assert.Equal(200, lines.Length);
            Assert.All(lines, line => Assert.Matches(Stamp + @"\d+x{2000}$", line));
            Assert.Equal(200, lines.Select(line => line.Split('\t')[1]).Distinct().Count());
        }

        [Fact]
        public void WriteLog2CreatesFolderAndSkipsEmpty()
        {
            Call(() => GLog.WriteLog2("first"));
            // Null and empty messages write nothing, so only two lines appear.
            Call(() => GLog.WriteLog2(null));
            Call(() => GLog.WriteLog2(""));
            Call(() => GLog.WriteLog2("second"));
            string[] lines = File.ReadAllLines(Path.Combine(Dir, "Log.txt"));
            Assert.Equal(2, lines.Length);
            Assert.Matches(Stamp + "first$", lines[0]);
            Assert.Matches(Stamp + "second$", lines[1]);
        }

        [Fact]
        public void RecordExceptionStartsEachEntryOnItsOwnLine()
        {
            Call(() => GLog.RecordException(new InvalidOperationException("boom")));
            Call(() => GLog.RecordException(new ArgumentException("bang")));
            // An exception entry can span several lines, so only lines that start with a stamp are
            // counted as entry starts.
            string[] starts = File.ReadAllLines(Day("Error.log")).Where(l => Regex.IsMatch(l, Stamp)).ToArray();
            Assert.Equal(2, starts.Length);
            Assert.Matches(Stamp + "System.InvalidOperationException: boom", starts[0]);
            Assert.Matches(Stamp + "System.ArgumentException: bang", starts[1]);
        }

        [Fact]
        public void RecordExceptionRestartsAtTenMegabytesAndSkipsNull()
        {
            Call(() => GLog.RecordException(null));
            // FileInfo.Length throws when the file is missing, so a null exception still leaves an
            // empty file behind but writes nothing into it.
            Assert.Equal(0, new FileInfo(Day("Error.log")).Length);

            // 10485760 bytes is 10 MiB, the restart limit for the error log.
            Fill(Day("Error.log"), 10485760);
            Call(() => GLog.RecordException(new Exception("fresh")));
            Assert.Matches(Stamp + "System.Exception: fresh", File.ReadAllText(Day("Error.log")));
        }
    }
}
