/*
 * These tests run BoardSetting.exe as a child mono process inside a throwaway temp tree, and also
 * call Program's static methods directly, using reflection for the non-public ones. Each test
 * instance copies the exe and template.xml into an app folder and creates an empty board folder
 * under a fake ProgramFiles. AddLanguage writes a per-language input.xml and sample files there.
 * Run starts the program with ProgramFiles and the registry store redirected into that tree, and
 * Board, Text and Gadget read the written board XML back by XPath. Dispose removes the whole tree
 * after each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace BoardSetting.Tests
{
    public class BoardSettingTests : IDisposable
    {
        // {0}: language, {1}: LaunchItem of the first area-A item, {2}: MarketPlace Height, {3}: extra SUM_INFO nodes
        const string Input = @"<BoardInput>
<BordInfo><Publisher>Test</Publisher></BordInfo>
<SUM_INFO><REV>2</REV><SUM_URL>http://localhost/Summary.xml</SUM_URL><DATA_URL>http://localhost/Board_{0}.zip</DATA_URL>{3}</SUM_INFO>
<BackPanelName><BoardCaption>Caption {0}</BoardCaption><AreaAName>Start {0}</AreaAName><AreaBName>Center</AreaBName><AreaCName>Service</AreaCName><AreaDName>Featured</AreaDName></BackPanelName>
<MarketPlace><URL>http://localhost/mp</URL><BoardName>Market</BoardName><Height>{2}</Height><Width>800</Width><ImageFileThumbnail>t.png</ImageFileThumbnail><ImageFileIcon>i.png</ImageFileIcon></MarketPlace>
<AreaA><Content>First</Content><LaunchItem>{1}</LaunchItem><ToolTip>tip</ToolTip></AreaA>
<AreaA><Content>Second</Content><LaunchItem>/nonexistent/tool.exe</LaunchItem></AreaA>
<AreaB><Content>Manual</Content><LaunchItem>manual.exe</LaunchItem><Parameters>n/a</Parameters><ImageFile>manual</ImageFile></AreaB>
<AreaC><Type>B</Type><Content>Web</Content><ImageFile>my pic.png</ImageFile><WEBSLICE_URL>http://localhost/slice</WEBSLICE_URL></AreaC>
<AreaD><Type>C</Type><Content>New</Content><ImageFile>my pic.png</ImageFile><RTF_NAME>news.rtf</RTF_NAME></AreaD>
<AreaE><Content>Info</Content><ImageFile>help</ImageFile><REG_KEY>HKLM\SOFTWARE\Test</REG_KEY></AreaE>
</BoardInput>";

        /// <summary>
        /// A fresh random folder per test instance, so tests never see each other's files.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string App { get { return Path.Combine(root, "app"); } }
        string RegistryFolder { get { return Path.Combine(root, "registry"); } }
        /// <summary>
        /// Run points ProgramFiles at root/pf, so the program writes each language's board under
        /// this folder, which the tests then read.
        /// </summary>
        string Installed { get { return Path.Combine(root, @"pf/SOLVIMEX/BulletinBoard/Gadgets/SolvimexGadgets"); } }

        /// <summary>
        /// File.Copy throws if the exe or template.xml is not in the test output folder, so a
        /// broken build fails here before any run.
        /// </summary>
        public BoardSettingTests()
        {
            Directory.CreateDirectory(App);
            Directory.CreateDirectory(Installed);
            foreach (string name in new[] { "BoardSetting.exe", "template.xml" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(App, name));
            }
        }

        /// <summary>
        /// Recursive delete of everything the test and the child process wrote under root.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Builds app/&lt;lang&gt;/input.xml and app/&lt;lang&gt;/files with two real assets and a
        /// Thumbs.db that the tests expect to be left out. For AddLanguage("en") the caption
        /// becomes "Caption en", DATA_URL ends in Board_en.zip, and the first area-A item launches
        /// the copied exe, a file that exists. The second area-A item points at a path that does
        /// not exist, which the /wo test relies on.
        /// </summary>
        void AddLanguage(string lang, string mpHeight = "600", string extraSummary = "")
        {
            string files = Path.Combine(App, lang, "files");
            Directory.CreateDirectory(files);
            foreach (string name in new[] { "my pic.png", "news.rtf", "Thumbs.db" })
            {
                File.WriteAllText(Path.Combine(files, name), name);
            }
            string launch = Path.Combine(App, "BoardSetting.exe");
            File.WriteAllText(Path.Combine(App, lang, "input.xml"), String.Format(Input, lang, launch, mpHeight, extraSummary));
        }

        /// <summary>
        /// Returns the child's exit code, and fails the test if it runs past 120000 ms, which is
        /// two minutes.
        /// </summary>
        int Run(string option)
        {
            var info = new ProcessStartInfo("mono", "BoardSetting.exe " + option)
            {
                WorkingDirectory = App,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables.Remove("DISPLAY");   // a dialog makes the run fail
            // Makes Mono ignore case and backslash-versus-slash differences in the paths the
            // program builds.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["ProgramFiles"] = Path.Combine(root, "pf");
            // Mono keeps its registry in files, and this folder is where the child reads and
            // writes it.
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = RegistryFolder;
            using (Process process = Process.Start(info))
            {
                // Both pipes are drained in the background so the child cannot stall on a full
                // output buffer; the text itself is not used.
                process.StandardOutput.ReadToEndAsync();
                process.StandardError.ReadToEndAsync();
                Assert.True(process.WaitForExit(120000), "BoardSetting.exe did not end");
                return process.ExitCode;
            }
        }

        XmlDocument Board(string lang)
        {
            return LoadXml(Path.Combine(Installed, lang, "SolvimexGadgetInfo.xml"));
        }

        static XmlDocument LoadXml(string path)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }

        /// <summary>
        /// Returns null when no node matches, so a missing node (Assert.Null) can be told apart
        /// from an empty one ("").
        /// </summary>
        static string Text(XmlDocument doc, string xpath)
        {
            XmlNode node = doc.SelectSingleNode(xpath);
            return node == null ? null : node.InnerText;
        }

        /// <summary>
        /// Example: Gadget("BackPanelGadget.BackPanelGadget") selects the GadgetSettings of the
        /// gadget whose ClassName equals that string.
        /// </summary>
        static string Gadget(string className)
        {
            return "//Gadget[ClassName='" + className + "']/GadgetSettings";
        }

        /// <summary>
        /// Finds a static method by name, public or not, and invokes it with the given arguments.
        /// </summary>
        static object Call(string method, params object[] args)
        {
            try
            {
                return typeof(Program).GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the method's own exception rather than the reflection wrapper, so
                // assertions see the real exception type.
                throw ex.InnerException;
            }
        }

        [Fact]
        public void DefaultRunWritesEachLanguageIntoTheInstalledBoard()
        {
            AddLanguage("en");
            AddLanguage("ja");
            // A folder without input.xml; the final assertion checks that it produces no installed
            // board folder.
            Directory.CreateDirectory(Path.Combine(App, "skip"));

            Assert.Equal(0, Run(""));

            XmlDocument en = Board("en");
            Assert.Equal("Caption en", Text(en, Gadget("BoardCaptionGadget.BoardCaptionGadget") + "/Content"));
            Assert.Equal("Start en", Text(en, Gadget("GettingStarted.GettingStarted") + "/Title"));
            Assert.Equal("Featured", Text(en, Gadget("BackPanelGadget.BackPanelGadget") + "/FeaturedPrograms"));
            XmlNodeList items = en.SelectNodes(Gadget("GettingStarted.GettingStarted") + "/Item");
            Assert.Equal(2, items.Count);
            Assert.Equal(Path.Combine(App, "BoardSetting.exe"), items[0].Attributes["LaunchItem"].Value);
            Assert.Equal("AfterLaunch", items[0].Attributes["Condition"].Value);
            Assert.Equal("tip", items[0]["ToolTip"].InnerText);
            string b = Gadget("LaptopCenterGadget.LaptopCenterGadget") + "/IconData";
            Assert.Equal("manual.exe", Text(en, b + "/LaunchItem"));
            // "n/a" in Parameters is written as empty text, not copied, and area B gets no Type
            // node.
            Assert.Equal("", Text(en, b + "/Parameters"));
            Assert.Null(en.SelectSingleNode(b + "/Type"));
            string c = Gadget("LaptopSASCenter.LaptopSASCenterGadget") + "/IconData";
            // Area C with Type B maps to IconGadget4, area D with Type C maps to IconGadget, and
            // area E is also IconGadget4.
            Assert.Equal("IconGadget4", Text(en, c + "/Type"));
            Assert.Equal("http://localhost/slice", Text(en, c + "/WebSlice/URL"));
            string d = Gadget("LaptopHelpCenter.LaptopHelpCenterGadget") + "/IconData";
            Assert.Equal("IconGadget", Text(en, d + "/Type"));
            Assert.Equal("news.rtf", Text(en, d + "/RTF/Name"));
            string e = Gadget("LaptopExArea.LaptopExAreaGadget") + "/IconData";
            Assert.Equal("IconGadget4", Text(en, e + "/Type"));
            Assert.Equal(@"HKLM\SOFTWARE\Test", Text(en, e + "/ShowRegistry/Key"));
            Assert.Equal("http://localhost/mp", Text(en, "/Gadgets/MarketPlace/URL"));

            Assert.True(File.Exists(Path.Combine(Installed, "en", "Summary.xml")));
            Assert.True(File.Exists(Path.Combine(Installed, "en", "my pic.png")));
            Assert.True(File.Exists(Path.Combine(Installed, "en", "news.rtf")));
            // Assets are copied next to the board XML, but Thumbs.db is not.
            Assert.False(File.Exists(Path.Combine(Installed, "en", "Thumbs.db")));
            Assert.Equal("Caption ja", Text(Board("ja"), Gadget("BoardCaptionGadget.BoardCaptionGadget") + "/Content"));
            Assert.False(Directory.Exists(Path.Combine(Installed, "skip")));
        }

        [Fact]
        public void WoDropsItemsWhoseFileIsMissing()
        {
            AddLanguage("en");

            Assert.Equal(0, Run("/wo"));

            XmlNodeList items = Board("en").SelectNodes(Gadget("GettingStarted.GettingStarted") + "/Item");
            // The item's last child is its text node, so this compares content texts: "Second" is
            // dropped because its launch file does not exist.
            Assert.Equal(new[] { "First" }, items.Cast<XmlNode>().Select(item => item.LastChild.Value));
        }

        [Fact]
        public void WebNeedsNoInstalledBoard()
        {
            // With the board folder gone, a non-zero exit can only come from the dialog, which
            // shows /web does not need the folder before it.
            Directory.Delete(Installed, true);
            Assert.NotEqual(0, Run("/web"));   // the input.xml dialog opens, and there is no display
        }

        [Fact]
        public void WebautoWritesSummaryAndDataZipAndTheirSignatures()
        {
            // The extra nodes name signature files for the summary and the data ZIP, which
            // /webauto then writes under app/web/en.
            AddLanguage("en", extraSummary: "<SUM_URL_SIGN>http://localhost/Summary.xml.signed</SUM_URL_SIGN><DATA_URL_SIGN>http://localhost/Board_en.zip.signed</DATA_URL_SIGN>");

            Assert.Equal(0, Run("/webauto"));

            string web = Path.Combine(App, "web", "en");
            // Each signature is verified with the program's own checksignature, so this checks
            // that signing and checking agree.
            Assert.True((bool)Call("checksignature", Path.Combine(web, "Summary.xml"), Path.Combine(web, "Summary.xml.signed")));
            Assert.True((bool)Call("checksignature", Path.Combine(web, "Board_en.zip"), Path.Combine(web, "Board_en.zip.signed")));
            // REV 2 comes straight from the input's SUM_INFO.
            Assert.Equal("2", Text(LoadXml(Path.Combine(web, "Summary.xml")), "/SUM_INFO/REV"));
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(web, "Board_en.zip")))
            {
                var names = zip.Entries.Select(entry => entry.FullName).ToList();
                Assert.Contains("SolvimexGadgetInfo.xml", names);
                Assert.Contains("news.rtf", names);
                Assert.Contains("my pic.png", names);
                Assert.DoesNotContain("Thumbs.db", names);
            }
        }

        [Fact]
        public void ZipThenUnzipGivesTheFilesBack()
        {
            string source = Path.Combine(root, "source");
            string target = Path.Combine(root, "target");
            Directory.CreateDirectory(source);
            Directory.CreateDirectory(target);
            // The name holds a space and a plus sign to check that such names survive the round
            // trip.
            File.WriteAllText(Path.Combine(source, "my pic+1.png"), "picture");
            File.WriteAllText(Path.Combine(source, "SolvimexGadgetInfo.xml"), "<Gadgets />");
            File.WriteAllText(Path.Combine(source, "Thumbs.db"), "cache");
            string zip = Path.Combine(root, "BoardData.zip");

            Program.startZip(source, zip);
            // The second call writes over the existing ZIP at the same path and must not throw.
            Program.startZip(source, zip);   // an earlier ZIP is replaced
            Program.startUnZip(target, zip);

            // Ordinal order puts uppercase S before lowercase m; Thumbs.db must not come back.
            Assert.Equal(new[] { "SolvimexGadgetInfo.xml", "my pic+1.png" },
                Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            Assert.Equal("picture", File.ReadAllText(Path.Combine(target, "my pic+1.png")));
        }

        [Fact]
        public void SignatureFailsOnceTheFileChanges()
        {
            string file = Path.Combine(root, "BoardData.zip");
            string signature = file + ".signed";
            File.WriteAllText(file, "board data");

            Call("createSignFile", file, signature);
            Assert.True((bool)Call("checksignature", file, signature));

            // Same length, one letter's case changed, so the check has to depend on content, not
            // size.
            File.WriteAllText(file, "board Data");
            Assert.False((bool)Call("checksignature", file, signature));
        }

        [Fact]
        public void MarketPlaceRefusesBlankCellsAndBadSizes()
        {
            // isAuditMode is static, so it stays true for later code in this test process.
            typeof(Program).GetField("isAuditMode", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
            Func<string, string, bool> accepts = (height, width) =>
            {
                var mp = Parse("<MarketPlace><URL>u</URL><BoardName>n</BoardName><Height>" + height + "</Height><Width>" + width
                    + "</Width><ImageFileThumbnail>t</ImageFileThumbnail><ImageFileIcon>i</ImageFileIcon></MarketPlace>");
                var board = Parse("<Gadgets />");
                bool ok = (bool)Call("setMPboard", mp.DocumentElement, board);
                // A true result must go with a MarketPlace node added to the board, and a false
                // result with none.
                Assert.Equal(ok, board.SelectSingleNode("//MarketPlace") != null);
                return ok;
            };
            // 100 is accepted and 99 refused as height, 2000 accepted and 2001 refused as width; a
            // blank height and a non-numeric width are refused too.
            Assert.True(accepts("100", "2000"));
            Assert.False(accepts("", "800"));
            Assert.False(accepts("99", "800"));
            Assert.False(accepts("600", "2001"));
            Assert.False(accepts("600", "wide"));
        }

        /// <summary>
        /// Parses from a string, where LoadXml above reads a file.
        /// </summary>
        static XmlDocument Parse(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        [Fact]
        public void ImagesMustExistUnlessBuiltIn()
        {
            // A missing file under root throws, while "Manual" and "web03" pass with no file
            // present.
            Assert.Throws<FileNotFoundException>(() => Program.checkImageFile(root, "missing.png"));
            Program.checkImageFile(root, "Manual");
            Program.checkImageFile(root, "web03");
        }

        [Fact]
        public void LaunchItemsLoseQuotesSpacesAndControlCharacters()
        {
            // Trace: the quotes, the tab, the CR and LF are removed, and the outer spaces are
            // trimmed, while the space inside "Program Files" stays.
            Assert.Equal(@"C:\Program Files\a.exe", Program.replaceExchar("\" C:\\Program Files\\a\t.exe\r\n\" "));
        }

        [Fact]
        public void AuditModeComesFromBothRegistryValues()
        {
            // Points this test process at the same registry folder the child gets from Run, so the
            // keys written here are the ones the child reads.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryFolder);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SOLVIMEX\SolvimexImage"))
            {
                key.SetValue("Standard", "1");
            }
            RegistryKey state = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State");
            state.SetValue("ImageState", "IMAGE_STATE_SPECIALIZE_RESEAL_TO_AUDIT");
            // Flush writes the value to the store before the child starts, since the key stays
            // open until Close.
            state.Flush();
            // An empty Market Place height is a blank cell, which setMPboard refuses.
            AddLanguage("en", "");

            Assert.Equal(0, Run(""));   // the run stops without the Market Place dialog
            // In audit mode the run ends with exit code 0 and writes no board XML for the
            // language.
            Assert.False(File.Exists(Path.Combine(Installed, "en", "SolvimexGadgetInfo.xml")));

            // Once the image state is no longer audit, the same blank height leads to the dialog.
            state.SetValue("ImageState", "IMAGE_STATE_COMPLETE");
            state.Close();
            Assert.NotEqual(0, Run(""));   // the Market Place dialog opens, and there is no display
        }
    }
}
