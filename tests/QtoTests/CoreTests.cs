/*
 * Tests the logging front end and the file-name version helper. The log test writes an information
 * line and an error with an exception, then reads every matching log file under the user profile
 * while the logger may still hold it open. The version test parses names of the form
 * name_major.minor.second.exe, compares the parsed versions and picks the newest from a list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using soldeto;
using Xunit;

namespace QtoTests
{
    public class CoreTests
    {
        [Fact]
        public void LogFront_WritesALineIntoTheLogFileUnderTheUserProfile()
        {
            LogCrap.LogFront.Log.Information("a line from the log test");
            LogCrap.LogFront.Log.Error("an error from the log test", new System.InvalidOperationException("the caught one"));

            var logs = Directory.GetFiles(Path.Combine(Dialogs.Home, "SolneZa"), "qto_seri*.log");
            var text = string.Concat(logs.Select(f =>
            {
                // FileShare.ReadWrite lets the test read a log file that the logger still has open
                // for writing.
                using (var reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd();
            }));
            Assert.Contains("INF] a line from the log test", text);
            // The exception's type and message follow the error text on the next line.
            Assert.Contains("ERR] an error from the log test" + System.Environment.NewLine + "System.InvalidOperationException: the caught one", text);
        }

        [Fact]
        public void MyFileVersion_ParsesNamesAndFindsTheNewest()
        {
            var v = MyFileVersion.FilenameToVersion("belvezo_qto_1.2.3.exe");
            Assert.Equal(("belvezo_qto", "1.2.3", 1, 2, 3), (v.name, v.version, v.major, v.minor, v.second));

            var plain = MyFileVersion.FilenameToVersion("setup.exe");
            // A name without the _x.y.z part keeps the whole file name and gets version "-1".
            Assert.Equal(("setup.exe", "-1"), (plain.name, plain.version));

            // The three versions differ first in the last part and then in the major part; a
            // version is not newer than itself, and an empty list gives null.
            var older = MyFileVersion.FilenameToVersion("a_1.10.0.exe");
            var newer = MyFileVersion.FilenameToVersion("a_1.10.2.exe");
            var major = MyFileVersion.FilenameToVersion("a_2.0.0.exe");
            Assert.True(MyFileVersion.IsNewer(newer, older));
            Assert.False(MyFileVersion.IsNewer(older, older));
            Assert.True(MyFileVersion.IsNewer(major, newer));
            Assert.Same(major, MyFileVersion.findNewestVersion(new List<MyFileVersion> { older, major, newer }));
            Assert.Null(MyFileVersion.findNewestVersion(new List<MyFileVersion>()));
        }
    }
}
