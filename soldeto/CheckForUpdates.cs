/*
 * Looks for a newer executable in a web folder and can download and run it. The folder page is
 * fetched with HttpClient and loaded into a WinForms WebBrowser on a separate STA thread. The text
 * of each anchor becomes a candidate file name, and names ending in ".exe" are parsed as
 * name_major.minor.second and compared with the running version. The public entry points set the
 * static logger for one call and clear it afterwards, and parsed names pass through a shared
 * static list. localUpdate chains the check, a confirmation dialog, a download into the temp
 * folder and a blocking run of the downloaded file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using System.Windows.Forms;
using System.Threading;

namespace soldeto
{
	/// <summary>
	/// Pairs the raw listing HTML with the names extracted from it, so the HTML can be reported
	/// when no candidate is found.
	/// </summary>
	public class ScraperResult
	{
		public List<string> FilesList;
		public string raw;
	}
	public class MyFileVersion
	{
		public string fullname;
		public string name;
		public string version;
		public int major;
		public int minor;
		public int second;
		/// <summary>
		/// FilenameIntoVersion reparses fullname_ and sets name, version and the numeric parts from
		/// it, e.g. "noname_0.0.0.exe" gives name "noname", version "0.0.0" and 0/0/0.
		/// </summary>
		public MyFileVersion(string fullname_, string name_, string version_)
		{
			name = name_;
			version = version_;
			fullname = fullname_;
			FilenameIntoVersion(fullname_, this);
		}
		public MyFileVersion(System.Version src, string name_)
		{
			name = name_;
			version = string.Format("{0}.{1}.{2}.{3}", src.Major, src.Minor, src.Build, src.Revision);
			fullname = name + "_" + version;
			FilenameIntoVersion(fullname, this);
		}
		/// <summary>
		/// Strictly greater, compared part by part, so equal versions return false. Parts that
		/// could not be parsed are -1 and rank below any real number.
		/// </summary>
		public static bool IsNewer(MyFileVersion L, MyFileVersion R)
		{
			if(L.major != R.major)	return (L.major > R.major);
			if(L.minor != R.minor)	return (L.minor > R.minor);
			return (L.second > R.second);
		}
		public static MyFileVersion FilenameToVersion(string filename)
		{
			MyFileVersion res = new MyFileVersion("-", "-", "-");
			return FilenameIntoVersion(filename, res);
		}
		/// <summary>
		/// Splits at the last underscore, so underscores earlier in the name stay in it. Everything
		/// after the final dot is treated as an extension: "app_2.10.3.exe" gives version "2.10.3"
		/// and 2/10/3. With no underscore, version becomes "-1" and the numeric fields keep
		/// whatever they held.
		/// </summary>
		public static MyFileVersion FilenameIntoVersion(string filename, MyFileVersion into)
		{
			int separ = filename.LastIndexOf('_');
			if(separ < 0)
			{
				into.fullname = filename;
				into.name = filename;
				into.version = "-1";
				return into;
			}
			string name = filename.Substring(0, separ);
			string ver = filename.Substring(separ + 1);
			int sep2 = ver.LastIndexOf('.');
			if(sep2 < 0)
			{
				// Without any dot the whole suffix is taken as the version number.
				sep2 = ver.Length;
			}
			string numver = ver.Substring(0,sep2);
			into.name = name;
			into.version = numver;
			into.fullname = filename;
			string[] numbers = numver.Split(new char[]{'.'});
			into.major = (numbers.Length > 0 && int.TryParse(numbers[0], out int major)) ? major : -1;
			into.minor = (numbers.Length > 1 && int.TryParse(numbers[1], out int minor)) ? minor : -1;
			into.second = (numbers.Length > 2 && int.TryParse(numbers[2], out int second)) ? second : -1;
			CheckForUpdates.LLog(string.Format("{0} => maj:{1}, min:{2}, sec:{3}, base:{4}", filename, into.major, into.minor, into.second, into.name));
			return into;
		}
		/// <summary>
		/// Returns null for an empty list. On ties the earlier entry is kept, because IsNewer is
		/// strict.
		/// </summary>
		public static MyFileVersion findNewestVersion(List<MyFileVersion> versions)
		{
			MyFileVersion top = null;
			foreach(MyFileVersion v in versions)
			{
				if(( top == null) || IsNewer(v, top))
				{
					top = v;
				}
			}
			return top;
		}
	}
	public class CheckForUpdates
	{
		/// <summary>
		/// Always writes to the console, and also to the logger if an entry point has set one.
		/// </summary>
		static public void LLog(string m)
		{
			Console.WriteLine(m);
			if(logger != null)
			{
				logger.doLog(m);
			}
		}

		/// <summary>
		/// Set and cleared by the *_EP methods, so logging is forwarded only during those calls.
		/// </summary>
		static ILog logger = null;

		public static MyFileVersion checkForUpdates_EP(ILog logger_, Version curVersion, string appName, string[] args, string profile, int year, string app_path)
		{
			logger = logger_;
			MyFileVersion curFileVersion = new MyFileVersion(curVersion, appName);
			MyFileVersion res = checkForUpdatesSync(curFileVersion, args, profile, year, app_path);
			logger = null;
			return res;
		}


		/// <summary>
		/// Version 0.0.0 makes any parsed release with a positive part count as newer.
		/// </summary>
		static readonly MyFileVersion dummyCurrentVersion = new MyFileVersion("noname_0.0.0.exe", "noname", "0.0.0");
		static bool attemptUpdates_TEST(string[] args, string profile, int year, string app_path)
		{
			MyFileVersion anyUpdate = checkForUpdatesSync(dummyCurrentVersion, args, profile, year, app_path);
			if(anyUpdate != null)
			{
				int updateResult = attemptUpdateImpl_EP(null, anyUpdate.fullname, args, profile, year, app_path);
				LLog(string.Format(" update-result: {0}", updateResult));
			}
			return (anyUpdate != null);
		}
		private static MyFileVersion checkForUpdatesSync(MyFileVersion curVersion, string[] args, string profile, int year, string app_path)
		{
			// Blocks the caller on the async check. The awaits below use ConfigureAwait(false), so
			// completion does not need the caller's synchronization context, for example a UI
			// thread.
			MyFileVersion updateVersion = checkForUpdatesAsync(args, profile, curVersion, year, app_path).GetAwaiter().GetResult();
			return updateVersion;
		}


		public static int attemptUpdateImpl_EP(ILog logger_, string versionFileName, string[] args, string profile, int year, string app_path)
		{
			logger = logger_;
			var url = updateURL(profile, year, app_path);
			// Relative file names given to GetAsync resolve against this folder URL.
			var client = new HttpClient { BaseAddress = url };
			int runRes = attemptUpdateAsync(versionFileName, client).GetAwaiter().GetResult();
			logger = null;
			return runRes;
		}
		private static Uri updateURL(string profile, int year, string app_path) 
		{
			// The trailing slash matters: without it, a relative file name would replace the last
			// path segment instead of being appended.
			Uri url = new Uri("https://static.updates.example/" + app_path + "/update/" + profile + "/");
			CheckForUpdates.LLog(String.Format("updateURL, profile:{0} -> {1}", profile, url));
			return url;
		}
		private static async Task<MyFileVersion> checkForUpdatesAsync(string[] args, string profile, MyFileVersion currentVersion, int year, string app_path)
		{
			Uri url = updateURL(profile, year, app_path);
			var client = new HttpClient { BaseAddress = url };

			// Get list of available files
			LLog("Available versions on " + url);
			var filesListResult = await getFilesList(client, url).ConfigureAwait(false);
			var availFilesList = filesListResult.FilesList;
			
			// The match on ".exe" is case-sensitive and drops listing entries such as
			// parent-directory links.
			var availVersions = availFilesList.Where(x =>
			{
				bool isExe = x.Length >= 4 && (x.Substring(x.Length - 4) == ".exe");
				LLog(string.Format("x:[{0}], len:{1} right(4):[{2}]", x, x.Length, (x.Length >= 4) ? x.Substring(x.Length - 4) : x));
				return isExe;
			}).Select(i => MyFileVersion.FilenameToVersion(i)).ToList<MyFileVersion>();

			// Find out if there is anything newer online
			var newest = MyFileVersion.findNewestVersion(availVersions);
			if(newest == null)
			{
				var html = filesListResult.raw;
				LLog("html resp from update server: [" + html + "]");
				// An empty or unparsable listing is an error rather than "no update".
				throw new Exception("did not find any download-archive candidates in folder web page [" + html + "]");
			}
			LLog("Newest: " + newest.fullname);
			LLog("Current: " + currentVersion.fullname);
			MyFileVersion anyNewerVersion = null;
			// Returns null when the newest online version is equal to or older than the current
			// one.
			if(MyFileVersion.IsNewer(newest,  currentVersion))
			{
				anyNewerVersion = newest;
			}
			LLog(string.Format(" updateVersion is newer? {0}", (anyNewerVersion != null)));
			return anyNewerVersion;
		}
		private static async Task<int> attemptUpdateAsync(string newVersion, HttpClient client)
		{
			string downloadedFile = await downloadFile(newVersion, client).ConfigureAwait(false);
			LLog("downloaded: " + downloadedFile);
			// A successful download is run at once, and its exit code becomes the result.
			int result = runDownloadedFile(downloadedFile);
			return result;
		}
		private static string outputPath()
		{
			return Path.GetTempPath();
		}
		private static async Task<string> downloadFile(string file, HttpClient client)
		{
			string outDir = Path.GetFullPath(outputPath());
			// The trailing separator stops a sibling folder whose name starts with the temp
			// folder's name from passing the prefix check.
			if(!outDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				outDir += Path.DirectorySeparatorChar;
			}
			string outFile = Path.GetFullPath(Path.Combine(outDir, file));
			// Rejects names that resolve outside the temp folder, for example through "..", and
			// names that resolve to the folder itself.
			if(!outFile.StartsWith(outDir, StringComparison.OrdinalIgnoreCase) || outFile.Length == outDir.Length)
			{
				throw new InvalidOperationException("download file name resolves outside the output folder: [" + file + "]");
			}
			var response = await client.GetAsync(file).ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
			// The buffer size is in bytes for the FileStream.
			int Constants_LargeBufferSize = 5000;
			// FileMode.Create overwrites an earlier download with the same name.
			using (Stream outStream = new FileStream(outFile, FileMode.Create, FileAccess.Write, FileShare.None, Constants_LargeBufferSize, useAsync: true))
			{
				await response.Content.CopyToAsync(outStream).ConfigureAwait(false);
			}
			return outFile;
		}
		private static int runDownloadedFile(string filePath)
		{
			// Blocks until the started program exits.
			var process = Process.Start(filePath, "");
			process.WaitForExit();
			int exitCode = process.ExitCode;
			LLog(string.Format("runDownloadedFile got {0} for {1}", exitCode, filePath));
			return exitCode;
		}
		private static async Task<ScraperResult> getFilesList(HttpClient client, Uri url)
		{
			var sUrl = url.ToString();
			var response = await client.GetAsync(sUrl).ConfigureAwait(false);
			var filesHtml = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			ScraperResult scraperResult = new ScraperResult();
			scraperResult.raw = filesHtml;
			doHtmlParsing(filesHtml, scraperResult);
			return scraperResult;
		}
		static void doHtmlParsing(string html, ScraperResult result)
		{
			// The WebBrowser control needs an STA thread. Join waits for parsing to finish before
			// the shared list is read.
			System.Threading.Thread t = new Thread(threadParseMain);
			t.SetApartmentState(ApartmentState.STA);
			t.Start(html);
			t.Join();
			// The result refers to the shared static list itself, so a later parse clears and
			// refills the same list.
			result.FilesList = theFilesList;
		}
		static void threadParseMain(object html)
		{
			using (var wb = new WebBrowser())
			{
				// Gives the control a document, so that Document is available to OpenNew before
				// the downloaded HTML is written.
				wb.DocumentText = "SomeText";
				System.Windows.Forms.HtmlDocument htmlDoc = wb.Document.OpenNew(true);
				htmlDoc.Write(((string)html));
				parseFilesFromDOM_IIS(htmlDoc);
			}
		}

		/// <summary>
		/// For listings that present files as list items, it collects the text of each li element.
		/// </summary>
		static void parseFilesFromDOM_Apache(System.Windows.Forms.HtmlDocument doc)
		{
			var theElementCollection = doc.GetElementsByTagName("li");
			theFilesList.Clear();
			foreach(System.Windows.Forms.HtmlElement curElement in theElementCollection)
			{
				string urlAddress = curElement.InnerText;
				if(verbose)
				{
					LLog(curElement.InnerText ?? "");
				}
				theFilesList.Add(urlAddress);
			}
		}
		/// <summary>
		/// Collects the visible text of every anchor, not its href, so the listing must show bare
		/// file names.
		/// </summary>
		static void parseFilesFromDOM_IIS(System.Windows.Forms.HtmlDocument doc)
		{
			var theElementCollection = doc.GetElementsByTagName("a");
			theFilesList.Clear();
			foreach(System.Windows.Forms.HtmlElement curElement in theElementCollection)
			{
				string urlAddress = curElement.InnerText;
				if(verbose)
				{
					LLog(curElement.InnerText ?? "");
				}
				theFilesList.Add(urlAddress);
			}
		}

		/// <summary>
		/// Cleared at the start of each parse. It holds the names from the most recent listing.
		/// </summary>
		private static readonly List<string> theFilesList = new List<string>();
		private static readonly bool verbose = false; //<<=== true, for extra console output!

		// local update from downloaded files, do not trust anything, do check web page first
		public static bool localUpdate(Version curVersion, int year, string app_path)
		{
			// The update check and the update use the "releases" profile and the "belvezo_qto"
			// product name.
			string[] args = new string[]{};
			string productName = "belvezo_qto";
			string profile = "releases"; //pick what profile to use on server
			ConsoleLogger tmpLogger = new ConsoleLogger();
			MyFileVersion anyNew = checkForUpdates_EP(tmpLogger, curVersion, productName, args, profile, year, app_path);
			bool didUpdate = false; //false if not updating (no newer release, or user cancel)
			if(anyNew != null)
			{
				// The dialog is shown only when a newer version exists.
				bool doUpdate = doYouWantToUpdate(curVersion, anyNew);
				if(!doUpdate)
				{
					return false;
				}
				int updateOK = attemptUpdateImpl_EP(tmpLogger, anyNew.fullname, args, profile, year, app_path);
				// Counts as updated only when the downloaded program exits with code 0.
				// Cancelling, or having no newer version, returns false.
				didUpdate = updateOK == 0;
			}
			return didUpdate;
		}
		private static bool doYouWantToUpdate(Version curVersion, MyFileVersion anyNew)
		{
			string caption = "Example Software, version upgrade available";
			string message = "There is a newer version available: " + anyNew.version + ".\n" + 
				string.Format("Your version is {0}.{1}.{2}\n", curVersion.Major, curVersion.Minor, curVersion.Build) + 
				"\nDo you want to upgrade?";
			// Only the OK button counts as consent. Cancel or closing the dialog means no update.
			bool doUpdate = (MessageBox.Show(message, caption, System.Windows.Forms.MessageBoxButtons.OKCancel) == DialogResult.OK);	
			return doUpdate;
		}
		/// <summary>
		/// Used by localUpdate. Because LLog also writes to the console, each message appears there
		/// twice.
		/// </summary>
		class ConsoleLogger : ILog
		{
			public void doLog(string s)
			{
				Console.WriteLine(s);
			}
		}
	}
}
