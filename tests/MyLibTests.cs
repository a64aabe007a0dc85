/*
 * Tests the MyLib helpers: argument parsing, CSV writing and reading, string and type helpers, XML
 * round trips through MyXml and MyXml2, and a file watcher. Failed XML reads are expected to be
 * reported to MyLib_Logger.ExceptLogger. Basic-auth HTTP is tested against a local HttpListener
 * that answers 200 or 401.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using MyLib;
using MyLib.Class;
using MyLib.Func;
using static Tests.TestUtil;

namespace Tests
{
    public class MyLibTests
    {
        [Fact]
        public void ArgMaster_SplitsAtFirstEqual_DropsEmptyParts_AndReportsMissingKeys()
        {
            // "Title=a=b" splits only at the first =, and "Body=" keeps an empty value.
            var arg = new MyArgMaster(new List<string> { "Title=a=b", "=x", "Body=", "plain", "TYPE=info" }, ArgTypeEnum.Equal_List);

            Assert.Equal("a=b", arg.GetVal("title"));
            Assert.Equal("info", arg.GetVal("Type"));
            Assert.Equal("", arg.GetVal("Body"));
            // An empty string means every needed key is present; keys match regardless of case.
            Assert.Equal("", arg.CheckNeccessArg(new List<string> { "title", "type" }));
            // Missing keys are listed with CRLF after each; Body counts as missing because its
            // value is empty, and X keeps the case it was asked with.
            Assert.Equal("Body\r\nX\r\n", arg.CheckNeccessArg(new List<string> { "Title", "Body", "X" }));
            // With (key, label) pairs, each missing key is shown as key：label.
            Assert.Equal("Body：本文\r\n", arg.CheckNeccessArg(new List<(string, string)> { ("Title", "題"), ("Body", "本文") }));
        }

        [Fact]
        public void Csv_QuotesWhatNeedsIt_AndReadsItBackWithHeader()
        {
            var csv = new MyCsvMaster(new List<string> { "A", "B" });
            // A comma or double quote forces quoting, and inner quotes are doubled.
            csv.AddRow(new() { ("A", "x,y"), ("B", "say \"hi\"") });
            // Line breaks and leading or trailing spaces also force quotes.
            csv.AddRow(new() { ("A", "line1\r\nline2"), ("B", " pad ") });
            // A missing column is written as an empty field, giving ",only".
            csv.AddRow(new() { ("B", "only") });

            var text = csv.ToCsvString();
            Assert.Equal("A,B\r\n\"x,y\",\"say \"\"hi\"\"\"\r\n\"line1\r\nline2\",\" pad \"\r\n,only\r\n", text);

            // When a header line is read, it replaces the headers given to the constructor.
            var read = new MyCsvMaster(new List<string> { "old" });
            Assert.True(read.ReadCsv(TempFile(text)));
            Assert.Equal(new[] { "A", "B" }, read.Headers);
            Assert.Equal(3, read.Rows.Count);
            Assert.Equal("x,y", read.GetVal(read.Rows[0], "A"));
            Assert.Equal("say \"hi\"", read.GetVal(read.Rows[0], "B"));
            // A quoted CRLF reads back as a single \n.
            Assert.Equal("line1\nline2", read.GetVal(read.Rows[1], "A"));
            Assert.Equal(" pad ", read.GetVal(read.Rows[1], "B"));
            Assert.Equal("", read.GetVal(read.Rows[2], "A"));
        }

        [Fact]
        public void Csv_ReadsWithoutHeader_SkipsLines_AndFailsOnMissingFileOrShortData()
        {
            // The first line is skipped, then two tab-separated lines are read; the third value
            // has no header and is dropped, and the short line gets an empty Y.
            var path = TempFile("skip me\r\n1\t2\t3\r\n4\r\n");
            var csv = new MyCsvMaster(new List<string> { "X", "Y" }, "\t");

            Assert.True(csv.ReadCsv(path, existsHeader: false, skipLines: 1));
            Assert.Equal(2, csv.Rows.Count);
            Assert.Equal(new List<(string, string)> { ("X", "1"), ("Y", "2") }, csv.Rows[0]);
            Assert.Equal(new List<(string, string)> { ("X", "4"), ("Y", "") }, csv.Rows[1]);

            Assert.False(csv.ReadCsv(path + ".none"));
            // A missing file gives false, and so does skipping more lines than the file holds.
            Assert.False(csv.ReadCsv(path, skipLines: 5));
        }

        [Fact]
        public void StringAndTypeHelpers_CutSplitAndJudge()
        {
            // Only digits are kept, so "a1-2b3" gives 123; with no digits the result is -1.
            Assert.Equal(123, MyString.GetOnlyNum("a1-2b3"));
            Assert.Equal(-1, MyString.GetOnlyNum("G"));
            // Empty parts between separators are kept.
            Assert.Equal(new[] { "a", "", "b" }, MyString.Split("a\r\n\r\nb", "\r\n"));
            // Text after the first separator, or null when there is none.
            Assert.Equal("b=c", MyString.GetFirstKeyToLast("a=b=c", "="));
            Assert.Null(MyString.GetFirstKeyToLast("abc", "="));
            // The next three cut before the first separator, before the last, and after the last,
            // with null when absent.
            Assert.Equal("a", MyString.GetFirstToFirstKey("a=b=c", "="));
            Assert.Equal("a=b", MyString.GetFirstToLastKey("a=b=c", "="));
            Assert.Equal("c", MyString.GetLastKeyToLast("a=b=c", "="));
            Assert.Null(MyString.GetLastKeyToLast("abc", "="));
            // Text between the first [ and the following ].
            Assert.Equal("ab", MyString.GetMiddleFromBegin("x[ab]y", "[", "]"));

            // Splits CSV text into rows of fields, honouring quotes and doubled quotes.
            var rows = MyString.ParseString("a,\"b,c\"\r\nd,\"e\"\"f\"");
            Assert.Equal(new[] { "a", "b,c" }, rows[0]);
            Assert.Equal(new[] { "d", "e\"f" }, rows[1]);

            Assert.True(MyTypeJudge.IsDouble("0.8"));
            Assert.False(MyTypeJudge.IsDouble(""));
            Assert.True(MyTypeJudge.IsInt("12"));
            Assert.False(MyTypeJudge.IsInt("1.5"));
            // The format must match exactly, so a day-first string fails against yyyy-MM-dd.
            Assert.True(MyTypeJudge.IsDateTime("2026-12-14", "yyyy-MM-dd"));
            Assert.False(MyTypeJudge.IsDateTime("14-12-2026", "yyyy-MM-dd"));
        }

        public class XmlData
        {
            public string Name = "";
            public int Num;
        }

        [Fact]
        public void Xml_RoundTripsFileAndString_AndBadXmlReachesExceptLogger()
        {
            var dir = NewTempDir();
            // The subfolder does not exist yet, so SerializeToFile has to create it.
            var path = Path.Combine(dir, "new", "d.xml");
            var back = new XmlData();

            Assert.True(MyXml.SerializeToFile(new XmlData { Name = "file", Num = 3 }, path));
            Assert.True(MyXml.DeserializeFromFile(ref back, path));
            Assert.Equal(("file", 3), (back.Name, back.Num));
            // A bare file name saves into the current folder.
            Assert.True(MyXml.SerializeToFile(new XmlData { Name = "bare" }, "MyXmlBare.xml"));
            File.Delete("MyXmlBare.xml");

            Assert.True(MyXml.DeserializeFromXmlStr(ref back, MyXml.Serialize(new XmlData { Name = "str" })));
            Assert.Equal("str", back.Name);

            var path2 = Path.Combine(dir, "d2.xml");
            Assert.True(MyXml2.WriteObjToXML(new XmlData { Name = "dc", Num = 7 }, path2));
            Assert.True(MyXml2.ReadObjFromXML(ref back, path2));
            Assert.Equal(("dc", 7), (back.Name, back.Num));
            // With its third argument true, the write fails when the target folder does not exist.
            Assert.False(MyXml2.WriteObjToXML(back, Path.Combine(dir, "none", "d3.xml"), true));

            var logged = new List<string>();
            // The logger is set only around the bad-XML calls and reset in finally so other tests
            // do not see it.
            MyLib_Logger.ExceptLogger = (ex, msg) => logged.Add(msg);
            try
            {
                File.WriteAllText(path2, "<bad");
                Assert.False(MyXml.DeserializeFromXmlStr(ref back, "<bad"));
                Assert.False(MyXml2.ReadObjFromXML(ref back, path2));
            }
            finally
            {
                MyLib_Logger.ExceptLogger = null;
            }
            // Each failed read logs once, and back keeps the values from its last good read.
            Assert.Equal(2, logged.Count);
            Assert.Equal("dc", back.Name);
        }

        [Fact]
        public void FileWatch_RunsActionWhenTheFileChanges()
        {
            var path = TempFile("a");
            using var changed = new ManualResetEventSlim();
            new MyFileWatchClass(path, () => changed.Set());

            // Changing only the write time must run the callback within five seconds.
            File.SetLastWriteTime(path, DateTime.Now.AddMinutes(1));

            Assert.True(changed.Wait(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task BasicHttp_AuthenticatesThenGetsAndDownloads_WrongPasswordGetsNothing()
        {
            // The local server answers hello only to id:pw.
            using var server = new BasicAuthServer("id", "pw", "hello");
            var http = new MyBasicHttpUtilClass("id", "pw", server.Url);

            Assert.Equal("hello", await http.GetBody(server.Url + "data"));
            Assert.True(await http.CheckTheUrlAuth(server.Url));
            // A POST check gives false even with the right credentials.
            Assert.False(await http.CheckTheUrlAuth(server.Url, HttpRequestTypeEnum.POST));
            var save = Path.Combine(NewTempDir(), "d.txt");
            await http.DownloadAsync(server.Url + "data", save);
            Assert.Equal("hello", File.ReadAllText(save));

            var wrong = new MyBasicHttpUtilClass("id", "bad", server.Url);
            // With a wrong password the server answers 401, and GetBody gives null.
            Assert.Null(await wrong.GetBody(server.Url));
            Assert.False(await wrong.CheckTheUrlAuth(server.Url));
        }

        /// <summary>Answers 401 unless the request carries the right Basic credentials.</summary>
        private sealed class BasicAuthServer : IDisposable
        {
            private readonly HttpListener _Listener = new HttpListener();
            public string Url { get; }

            public BasicAuthServer(string id, string pw, string body)
            {
                // Port 0 asks the system for a free port; the probe is stopped so HttpListener can
                // take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
                _Listener.Prefixes.Add(Url);
                _Listener.Start();
                // Same form that MyHttp.BasicAuth builds.
                var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(id + ":" + pw));
                Task.Run(async () =>
                {
                    // Serves one request at a time until the listener is closed.
                    while (_Listener.IsListening)
                    {
                        var ctx = await _Listener.GetContextAsync();
                        // Any request without this exact header, a wrong password included, gets
                        // 401 and the body denied.
                        var ok = ctx.Request.Headers["Authorization"] == expected;
                        ctx.Response.StatusCode = ok ? 200 : 401;
                        var bytes = Encoding.UTF8.GetBytes(ok ? body : "denied");
                        ctx.Response.OutputStream.Write(bytes);
                        ctx.Response.Close();
                    }
                });
            }

            public void Dispose() => _Listener.Close();
        }
    }
}
