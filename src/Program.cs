/*
 * Builds board definition files for a desktop bulletin-board gadget host from per-language
 * input.xml files and a shared template.xml. It can also write an update summary, zip the result,
 * and sign or verify files with RSA. Main reads the command-line switches: /sign, /verify, /help,
 * /zip and /unzip each run one dialog-driven helper and return, and they are checked in that
 * order. Otherwise, for each language folder, Main loads the template and copies into it the
 * input's comment, summary data, panel names, market-place data and area A items; it then calls
 * setIconGadget for areas B to E, prunes empty entries and saves SolvimexGadgetInfo.xml. Output
 * goes to the installed folder, or, with /web and /webauto, to a temporary folder that is zipped,
 * optionally signed and then deleted. The only state shared between methods is isAuditMode, which
 * Main sets first and showMPboardError reads.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.IO.Packaging;
using System.Security.Cryptography;
using System.Web;
using Microsoft.Win32;
using System.Globalization;

namespace BoardSetting
{
	/// <summary>
	/// Holds every path, XPath and node-name constant the run relies on, so element names in
	/// input.xml and template.xml must match these strings exactly.
	/// </summary>
	class Program
	{
        #region Value
		private const int							A_STUCK_CNT					= 6;
		// ファイルの場所
		private const string						BULLETIN_PATH				= @"%ProgramFiles%\SOLVIMEX\BulletinBoard\DefaultSettings\";
		private const string						BULLETIN_DEFAULT_DATE		= @"%ProgramFiles%\SOLVIMEX\BulletinBoard\DefaultSettings\default\default\Boards";
		private const string						BULLETIN_DEFAULT_XML		= @"%ProgramFiles%\SOLVIMEX\BulletinBoard\DefaultSettings\default\default\Boards.xml";
        /// <summary>
        /// Main expands this with ExpandEnvironmentVariables. Each language folder's output goes to
        /// a subfolder of this path with the same name as that language folder. If the path does
        /// not exist, only /web or /webauto can run.
        /// </summary>
        private const string                        BULLETIN_MUI_PATH           = @"%ProgramFiles%\SOLVIMEX\BulletinBoard\Gadgets\SolvimexGadgets\";
		// inputファイルでの各エリアを参照するXPath
		private const string						INPUT_A_XPATH				= @"//AreaA";
		/// <summary>
		/// Each area XPath matches every element of that name anywhere in input.xml, in document
		/// order, so the number of matches sets how many icons the area gets.
		/// </summary>
		private const string						INPUT_B_XPATH				= @"//AreaB";
		private const string						INPUT_C_XPATH				= @"//AreaC";
		private const string						INPUT_D_XPATH				= @"//AreaD";
		private const string						INPUT_E_XPATH				= @"//AreaE";
		/// <summary>
		/// Used only under /wo. It matches elements named exactly LaunchItem, so LaunchItem64 paths
		/// are never tested for existence.
		/// </summary>
		private const string						INPUT_LOUNCH_XPATH			= @"//LaunchItem";
		private const string						INPUT_IMAGEFILE_XPATH		= @"//ImageFile";
        /// <summary>
        /// These five source paths pair one-to-one, in order, with the BACKPANEL_* targets below in
        /// Main's setBackPanelName calls.
        /// </summary>
        private const string                        INPUT_BOARD_NAME            = @"//BackPanelName/BoardCaption";
        private const string                        INPUT_A_NAME                = @"//BackPanelName/AreaAName";
        private const string                        INPUT_B_NAME                = @"//BackPanelName/AreaBName";
        private const string                        INPUT_C_NAME                = @"//BackPanelName/AreaCName";
        private const string                        INPUT_D_NAME                = @"//BackPanelName/AreaDName";
		/// <summary>
		/// Each child of this element becomes "name=text " in an XML comment that is added to both
		/// the board file and the summary.
		/// </summary>
		private const string						INPUT_COMMENT				= @"//BordInfo";
        // ローカルでの監査モード状態を判断するためのレジストリ値
        private const string						SOLVIMEX_IMAGE_REGPATH		= @"SOFTWARE\SOLVIMEX\SolvimexImage";
        /// <summary>
        /// Audit mode needs this value to read "1" (compared ignoring case) and, at the same time,
        /// the setup ImageState below to equal the reseal-to-audit state.
        /// </summary>
        private const string                        SOLVIMEX_IMAGE_REGKEY        = @"Standard";
        private const string                        SOLVIMEX_IMAGE_REGVALUE      = @"1";
        private const string                        IMAGE_STATE_REGPATH		    = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State";
        private const string                        IMAGE_STATE_REGKEY          = @"ImageState";
        private const string                        IMAGE_STATE_REGVALUE        = @"IMAGE_STATE_SPECIALIZE_RESEAL_TO_AUDIT";
        //outputファイルでの各エリアを参照するXPath
		private const string						TARGET_A_XPATH				= @"//Gadget[ClassName/text() = ""GettingStarted.GettingStarted""]/GadgetSettings/Item";
		/// <summary>
		/// Each target selects the GadgetSettings of the gadget whose ClassName text equals the
		/// quoted name; setIconGadget appends its IconData entries under the first such match.
		/// </summary>
		private const string						TARGET_B_XPATH				= @"//Gadget[ClassName/text() = ""LaptopCenterGadget.LaptopCenterGadget""]/GadgetSettings";
		private const string						TARGET_C_XPATH				= @"//Gadget[ClassName/text() = ""LaptopSASCenter.LaptopSASCenterGadget""]/GadgetSettings";
		private const string						TARGET_D_XPATH				= @"//Gadget[ClassName/text() = ""LaptopHelpCenter.LaptopHelpCenterGadget""]/GadgetSettings";
		private const string						TARGET_E_XPATH				= @"//Gadget[ClassName/text() = ""LaptopExArea.LaptopExAreaGadget""]/GadgetSettings";
		private const string						TARGET_ALLGADGET_XPATH		= @"//Gadgets/Gadget";
		/// <summary>
		/// Matches every IconData element in the board. Main deletes those left without text, which
		/// are the ones created for source items that had no Content.
		/// </summary>
		private const string						TARGET_ICONDATA				= @"//IconData";
        /// <summary>
        /// Targets for the board caption and the titles of four panels. If the template lacks one
        /// of these elements, setBackPanelName leaves that name unset and raises no error.
        /// </summary>
        private const string                        BACKPANEL_CAPTION_NAME      = @"//Gadget[ClassName/text() = ""BoardCaptionGadget.BoardCaptionGadget""]/GadgetSettings/Content";
        private const string                        BACKPANEL_GETSETTINGS_NAME  = @"//Gadget[ClassName/text() = ""GettingStarted.GettingStarted""]/GadgetSettings/Title";
        private const string                        BACKPANEL_LAPTOPCENTER_NAME = @"//Gadget[ClassName/text() = ""BackPanelGadget.BackPanelGadget""]/GadgetSettings/LaptopCenter";
        private const string                        BACKPANEL_LAPTOPSERVICE_NAME= @"//Gadget[ClassName/text() = ""BackPanelGadget.BackPanelGadget""]/GadgetSettings/LaptopService";
        private const string                        BACKPANEL_FEATURED_NAME     = @"//Gadget[ClassName/text() = ""BackPanelGadget.BackPanelGadget""]/GadgetSettings/FeaturedPrograms";
		// C
		private const string						AFFILIATE_ICON1				= @"IconGadget";
		/// <summary>
		/// Class names passed to setIconGadget's three slots. An input Type of "B" maps to the
		/// second name, "C" to the third, and anything else to the first. For area D, "B" gives
		/// IconGadget7, "C" gives IconGadget and "A" gives IconGadget6.
		/// </summary>
		private const string						AFFILIATE_ICON2				= @"IconGadget6";
		private const string						AFFILIATE_ICON3				= @"IconGadget7";
		// B
		private const string						MAMUAL_DEFAULT				= @"IconGadget2";
		/// <summary>
		/// WEBLINK serves as the Type for "B" items in area C and as the default Type for area E.
		/// </summary>
		private const string 						WEBLINK						= @"IconGadget4";
		private const string 						WEBLINK_ICON				= @"IconGadget5";
		// ファイル名
        private const string                        FILENAME_TEMPLATE_XML       = @"template.xml";
		/// <summary>
		/// Under /web the chosen file must carry exactly this name, compared case-sensitively, so
		/// "Input.xml" is rejected.
		/// </summary>
		private const string 						FILENAME_SOURCE_XML 		= @"input.xml";
		/// <summary>
		/// Name of the generated board definition. It is saved into the output folder, and the /zip
		/// path checks that it exists.
		/// </summary>
		private const string						FILENAME_INFO_XML			= @"SolvimexGadgetInfo.xml";
        private const string            		FILENAME_SUMMARY_XML		= @"Summary.xml";
		/// <summary>
		/// Subfolder of each language folder. Its top-level files, apart from Thumbs.db, are copied
		/// into the output, and checkImageFile looks for referenced images here.
		/// </summary>
		private const string						PICTURE_DIR					= @"files";	// 背景画像のディレクトリ名
        private const string                        BOADS_DIR                   = @"Boards"; // BOARDS.xmlのディレクトリ名
		// Summary.xml専用のノード名
        private const string            			SUM_ROOT					= @"SUM_INFO";
        /// <summary>
        /// REV and SUM_URL are required for a summary to be written. The others are optional and
        /// come out as empty elements when absent.
        /// </summary>
        private const string            			SUM_REV						= @"REV";
		private const string            			SUM_URL						= @"SUM_URL";
        private const string            			SUM_DATA               		= @"DATA_URL";
        private const string            			SUM_URL_SIGN        		= @"SUM_URL_SIGN";
		private const string            			SUM_DATA_SIGN				= @"DATA_URL_SIGN";
        // Summary.xml専用ノード以下のUPDATE_POLICY用のノード名
        private const string            			SUM_UPDATECONTROL_ROOT		= @"UPDATECONTROL";
        /// <summary>
        /// These are read from an UPDATECONTROL element anywhere in input.xml but written flat
        /// under SUM_INFO, beside REV and SUM_URL, not inside a nested UPDATECONTROL element.
        /// </summary>
        private const string            			SUM_FORMAT_VER				= @"XML_VERSION";
        private const string            			SUM_MWAIT_DAYS				= @"MIN_WAIT_DAYS";
        private const string            			SUM_MWAIT_C_DAYS			= @"MIN_WAIT_CHECK_DAYS";
        private const string            			SUM_RETRY_D_HOURS			= @"RETRY_DELAY_HOURS";
        private const string            			SUM_RETRY_D_RATIO			= @"RETRY_DELAY_BACKOFF_RATIO";
        private const string            			SUM_DAF				        = @"DIE_AFTER_DAYS";
        private const string            			SUM_CONTINUE            	= @"CONTINUE";
        // inputファイル専用
        private const string                        XML_CONTENT                 = @"Content";
		/// <summary>
		/// These names serve three roles: child names in input.xml, attribute names on area A
		/// template items, and element names inside each IconData.
		/// </summary>
		private const string						XML_LAUNCH32				= @"LaunchItem";
		private const string						XML_LAUNCH64				= @"LaunchItem64";
		private const string						XML_PARAMETERS32			= @"Parameters";
		private const string						XML_PARAMETERS64			= @"Parameters64";
		private const string						XML_TOOLTIP					= @"ToolTip";
        //Market Place
        private const string						XML_MP_CURRENT				= @"MarketPlace";
        /// <summary>
        /// Names of the MarketPlace children; setMPboard requires all six. Height and Width also
        /// name the size elements of RTF and WebSlice entries.
        /// </summary>
        private const string						XML_MP_URL					= @"URL";
        private const string                        XML_MP_BOARDNAME			= @"BoardName";
        private const string						XML_MP_HEIGHT				= @"Height";
        private const string						XML_MP_WIDTH				= @"Width";
        private const string						XML_MP_THUMB_FILE			= @"ImageFileThumbnail";
        private const string						XML_MP_ICON_FILE			= @"ImageFileIcon";
        // 署名用
      	private const string            			PRIVATE_KEY					= @"<RSAKeyValue><Modulus>hPIKs+xK9+/fSG12UgP8B+NxuOYYZ8acLsaPy2XsdOFk/oV90ccG9hXmMUJlEbshFYpdU7leJc3Hzo7QjuxomjfBxoJuag0bWFbbbAh4ZBdFals4DRgpw2wFXf7V2ozmS/TltyYP92dYE1gJeskUJdLHXsWAzcnYiO6dsNkhpDU=</Modulus><Exponent>AQAB</Exponent><P>lHXYTMw74CBdd3MrB2SOTomhooszXP8q2Md3q5hfk1q/F93VwkGYFH3I2XCm8EiuiR9xHW3COccUPhawNBdbWw==</P><Q>5T8oB+aDqtPmMeMr/ZEuhiG/KnMleV8SgiMJq4AyQMQ4UlMcUFskP7BUU1LP8f2V/uEqHUBGNY3NfKfmdGJjrw==</Q><DP>CK/4r03INy5Nqd7AZtdYiHn/Tl6s68U2waaydwUcmqfVxNTDXHGwL4rIxQiVjDwEkpuXZ+xzUCQ5KAT13KZ9Pw==</DP><DQ>nZOj+IpCxxGQkYoNmuZIjHp15L/xalQnbLyY0QH1iP9Xl375X2LGr+CMlhm+RiCBEgnD4QdlOzqVnLHsfuOCkQ==</DQ><InverseQ>Qea+d5vE/QxHkaa0c5LvPwY+NReYsYrhDoF+1aIHJwfdQ6WdcNMFL2smOhmpjM/QKgVDJwmR9j9lG25F+NYvJg==</InverseQ><D>fb+HWhoF6zCrjRFkmj0Eld2Pgqm5qecVcbUE7AnTN9a+NXTExrivn/Kk0jEP8k6DA6Hllry+DZnwBTPWl2mLofYZlRZK7QPAvXFHcNHqMhTwKFurvxGA1aW2N8I9atzERfYQ+FvmYZlF1n+l8SjN0extxyW3KU7tOij5PQeKt10=</D></RSAKeyValue>";
		/// <summary>
		/// Public half of the key pair, used by checksignature to verify signatures that
		/// createSignFile makes with PRIVATE_KEY.
		/// </summary>
		private const string            			PUBLIC_KEY                  = @"<RSAKeyValue><Modulus>hPIKs+xK9+/fSG12UgP8B+NxuOYYZ8acLsaPy2XsdOFk/oV90ccG9hXmMUJlEbshFYpdU7leJc3Hzo7QjuxomjfBxoJuag0bWFbbbAh4ZBdFals4DRgpw2wFXf7V2ozmS/TltyYP92dYE1gJeskUJdLHXsWAzcnYiO6dsNkhpDU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        //SOLVIMEX限定機能 MS監査モードかどうか
        static Boolean isAuditMode;
        #endregion
        #region "Function"
        /// <summary>
        /// The WinForms common dialogs opened by /web, /sign, /verify, /zip and /unzip need a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] arg)
        {
            //MS監査モードかどうか
            isAuditMode = false;
            // Any failure here is swallowed and leaves isAuditMode false. For example, a missing
            // registry key makes OpenSubKey return null, and the next call on it then throws.
            try
            {
                // A fixed culture keeps the case-insensitive comparisons below independent of the
                // machine's regional settings.
                CultureInfo ci = new CultureInfo("en-US");
                RegistryKey solvimexImageKey = Registry.LocalMachine.OpenSubKey(SOLVIMEX_IMAGE_REGPATH);
                // A value stored as a non-string type fails this cast, and the catch below then
                // also leaves audit mode off.
                String solvimexImageValue = (String)solvimexImageKey.GetValue(SOLVIMEX_IMAGE_REGKEY);
                solvimexImageKey.Close();
                RegistryKey imageStateKey = Registry.LocalMachine.OpenSubKey(IMAGE_STATE_REGPATH);
                String imageStateValue = (String)imageStateKey.GetValue(IMAGE_STATE_REGKEY);
                imageStateKey.Close();
                Boolean isSolvimexImage = false;
                Boolean isAuditState = false;
                // A missing value reads as null, which String.Compare orders before any string. It
                // therefore never equals the expected value, and the flag stays false.
                if (String.Compare(SOLVIMEX_IMAGE_REGVALUE, solvimexImageValue, true, ci) == 0)
                {
                    isSolvimexImage = true;
                }
                if (String.Compare(IMAGE_STATE_REGVALUE, imageStateValue, true, ci) == 0)
                {
                    isAuditState = true;
                }
                // Both conditions must hold; the image marker without the audit state, or the
                // reverse, leaves audit mode off.
                if (isSolvimexImage)
                {
                    if (isAuditState)
                    {
                        isAuditMode = true;
                    }
                }
            }
            catch
            {
                ;
            }

            // Errors not handled further in, such as the FileNotFoundException from
            // checkImageFile, end up here as one message box, and the whole run stops.
            try
			{
				// オプションの確認
				bool optionNotScheduled = false;
				bool optionSelectFolder = false;
                bool optionWebLocal = false;
                bool optionZipFile = false;
                bool optionUnzipFile = false;
                bool optionHelp = false;
                bool optionFileSign = false;
                bool optionVerifyFile = false;
				// Switches are matched as exact, case-sensitive whole arguments, so "/WEB" or
				// "-web" are ignored. Several switches can be set at once.
				if (0 <= Array.IndexOf(arg, "/wo"))
				{
					optionNotScheduled = true;
				}
				if (0 <= Array.IndexOf(arg, "/web"))
				{
					optionSelectFolder = true;
				}
				if (0 <= Array.IndexOf(arg, "/webauto"))
				{
					optionWebLocal = true;
				}
				if (0 <= Array.IndexOf(arg, "/zip"))
				{
					optionZipFile = true;
				}
				if (0 <= Array.IndexOf(arg, "/unzip"))
				{
					optionUnzipFile = true;
				}
                if (0 <= Array.IndexOf(arg, "/help") || 0 <= Array.IndexOf(arg, "/h"))
                {
                    optionHelp = true;
                }
                if (0 <= Array.IndexOf(arg, "/sign"))
                {
                    optionFileSign = true;
                }
                if (0 <= Array.IndexOf(arg, "/verify"))
                {
                    optionVerifyFile = true;
                }


                // The standalone actions are tried in this order and the first one set runs alone,
                // so "/zip /sign" only signs.
                if (optionFileSign)
                {
                    signFile();
                    return;
                }

                if (optionVerifyFile)
                {
                    verifyFile();
                    return;
                }

                if (optionHelp)
                {
                    showHelp();
                    return;
                }

                if (optionZipFile)
                {
                    zipFile();
                    return;
                }

                if (optionUnzipFile)
                {
                    unzipFile();
                    return;
                }

                // The executable's folder holds template.xml and, outside /web, the language
                // subfolders that each hold an input.xml.
                string startupPath = System.Windows.Forms.Application.StartupPath;

                string systemBulletinPath = System.Environment.ExpandEnvironmentVariables(@BULLETIN_MUI_PATH);

                // /webauto never touches the installed folder. It writes each language's
                // Summary.xml, zip and signatures under a "web" folder beside the executable,
                // creating it if missing.
                if (optionWebLocal)
                {
                    systemBulletinPath = Path.Combine(startupPath, "web");
                    Directory.CreateDirectory(systemBulletinPath);
                }
                else
                {
                    // Without the installed folder, only /web can continue, because its output
                    // goes to a temporary folder and to paths the user picks.
                    if (!(Directory.Exists(systemBulletinPath)))
                    {
                        if (!optionSelectFolder)
                        {
                            Console.WriteLine("SOLVIMEX Bulletin Board does not insatalled.");
                            return;
                        }
                        else
                        {
                            systemBulletinPath = startupPath;
                        }
                    }
                }
                var sourceTemplateFileName = "";
                // template.xml must sit beside the executable in every mode; without it nothing is
                // written.
                if (File.Exists(Path.Combine(startupPath, FILENAME_TEMPLATE_XML)))
                {
                    sourceTemplateFileName = Path.Combine(startupPath, FILENAME_TEMPLATE_XML);
                }
                else
                {
                    Console.WriteLine("Source file does not exists.");
                    return;
                }

                DirectoryInfo folder;
                DirectoryInfo[] folders;
                var sourceFileName = "";
                var selectFolder = "";
                var summaryFileName = "";

                // /web asks in turn for input.xml, the image folder and the summary destination.
                // Cancelling any of the three dialogs ends the run with nothing written.
                if (optionSelectFolder)
                {
                    // The hidden form only serves as the owner window of the dialogs and is
                    // disposed when the using block ends.
                    using (Form winForm = new Form())
                    {
                        winForm.Visible = false;
                        winForm.Activate();

                        var openSourceDialog = new OpenFileDialog();
                        openSourceDialog.FileName = FILENAME_SOURCE_XML;
                        openSourceDialog.Filter = "input XML file(input.xml)|*.xml";
                        openSourceDialog.Title = "Select the target input.xml";
                        openSourceDialog.RestoreDirectory = true;
                        if (openSourceDialog.ShowDialog(winForm) == DialogResult.OK)
                        {
                            sourceFileName = openSourceDialog.FileName;
                            // Only the name is checked, not the contents. Any other name shows a
                            // message and ends the run.
                            if (FILENAME_SOURCE_XML != Path.GetFileName(sourceFileName))
                            {
                                System.Windows.Forms.MessageBox.Show("The file name is wrong");
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }

                        var folderBrowserDialog = new FolderBrowserDialog();
                        folderBrowserDialog.Description = "Select the SOLVIMEX Board data folder.";
                        if (folderBrowserDialog.ShowDialog(winForm) == DialogResult.OK)
                        {
                            selectFolder = folderBrowserDialog.SelectedPath;
                        }
                        else
                        {
                            return;
                        }

                        var saveDialog = new SaveFileDialog();
                        saveDialog.FileName = "summary.xml";
                        saveDialog.Filter = "Summary XML file(summary.xml)|*.xml";
                        saveDialog.Title = "Select the preservation destination of summary.xml and data ZIP file.";
                        if (saveDialog.ShowDialog(winForm) == DialogResult.OK)
                        {
                            summaryFileName = saveDialog.FileName;
                        }
                        else
                        {
                            return;
                        }
                    }

                    // /web processes exactly one folder, the one holding the chosen input.xml. It
                    // takes images from the folder picked in the second dialog, not from a files
                    // subfolder.
                    folder = new DirectoryInfo(Path.GetDirectoryName(sourceFileName));
                    folders = new DirectoryInfo[] { folder };
                }
                else
                {
                    folder = new DirectoryInfo(startupPath);
                    // Every immediate subfolder is a candidate language folder; those without an
                    // input.xml are skipped in the loop below.
                    folders = folder.GetDirectories();
                }

				foreach (DirectoryInfo languageFolder in folders)
				{
					string languageFolderPath = languageFolder.FullName;
					string summarySignFilePath = "";
					string imageFilePath = "";
					// Default name of the data zip. In the web modes it is replaced by the file
					// name of DATA_URL when the summary gives one.
					string dataZipFileName = "BoardData.zip";
					string inputFilePath = "";
					string dataFilePath = "";
					string dataSignFilePath = "";
                    // Becomes false only when /web finds incomplete summary data and the user
                    // chooses to continue; the summary path is then left out of the success
                    // message.
                    bool okSummary = true;
					if (optionSelectFolder)
					{
						inputFilePath = sourceFileName;
						imageFilePath = selectFolder;
					}
					else
					{
						// Folders without input.xml, including a "web" folder left by an earlier
						// /webauto run, are skipped silently.
						if (!(File.Exists(Path.Combine(languageFolderPath, FILENAME_SOURCE_XML))))
						{
							continue;
						}
						// Outside /web each language reads its own input.xml and takes images from
						// its own files subfolder.
						inputFilePath = Path.Combine(languageFolderPath, FILENAME_SOURCE_XML);
						imageFilePath = Path.Combine(languageFolderPath, PICTURE_DIR);
					}
					string outputPath = "";
					string boardDataOutputPath = "";

					if (optionSelectFolder)
					{
						// A randomly named temporary folder collects the board file and images so
						// they can be zipped as a flat set and then deleted.
						string outTemp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
						DirectoryInfo outTempInfo = Directory.CreateDirectory(outTemp);
						outputPath = outTempInfo.FullName;
					}
                    else if (optionWebLocal)
                    {
                        // /webauto keeps one output folder per language, named like the source
                        // language folder, for the summary, zip and signatures.
                        boardDataOutputPath = Path.Combine(systemBulletinPath, languageFolder.Name);
                        Directory.CreateDirectory(boardDataOutputPath);
                        string outTemp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                        DirectoryInfo outTempInfo = Directory.CreateDirectory(outTemp);
                        outputPath = outTempInfo.FullName;
                        summaryFileName = Path.Combine(boardDataOutputPath, FILENAME_SUMMARY_XML);
                    }
					else
					{
						// The default mode writes straight into the installed folder. If the
						// language subfolder cannot be created, the whole run stops, not just this
						// language.
						outputPath = Path.Combine(systemBulletinPath, languageFolder.Name);
						if (!directoryCheck(outputPath))
						{
							return;
						}
					}
                    // XMLファイル構築
					XmlDocument sourceXML		= new XmlDocument();
					// Fresh documents are created per language, so the template is reloaded and
					// edits for one language never leak into the next.
					XmlDocument localBoard		= new XmlDocument();
					XmlDocument summaryXML      = new XmlDocument();
                    // A malformed input.xml ends the entire run with a message; earlier languages
                    // stay written and later ones are untouched.
                    try
                    {
                        sourceXML.Load(inputFilePath);
                    }
                    catch
                    {
                        System.Windows.Forms.MessageBox.Show("input.xml may crushed");
                        return;
                    }
					// 雛形を開く
					localBoard.Load(sourceTemplateFileName);
					// コメントの追加
					XmlNode	commentNode			= sourceXML.SelectSingleNode(INPUT_COMMENT);
					// For example, a BordInfo holding <Ver>2</Ver><Lang>en</Lang> yields "Ver=2
					// Lang=en ", with a trailing space.
					StringBuilder commentStringBuild = new StringBuilder();
					if (commentNode != null)
					{
						foreach (XmlNode node in commentNode)
						{
							commentStringBuild.Append(node.Name + "=" + node.InnerText + " ");
						}
					}
					if (0 < commentStringBuild.Length)
					{
						// The comment goes after the template's root element, at document level,
						// because the document already has its single root.
						localBoard.AppendChild(localBoard.CreateComment(commentStringBuild.ToString()));
					}

                    // Any failure while building, saving or signing the summary is reported as a
                    // permission problem and ends the run.
                    try
                    {
                        // Summary.xml 編集
                        XmlNode summaryNode = sourceXML.SelectSingleNode("//" + SUM_ROOT);
                        // Without SUM_INFO no summary is made and no warning is shown. The warning
                        // further down appears only when SUM_INFO exists but lacks REV or SUM_URL.
                        if (summaryNode != null)
                        {
                            XmlNode revxml = summaryNode.SelectSingleNode(SUM_REV);
                            XmlNode urlxml = summaryNode.SelectSingleNode(SUM_URL);
                            dataFilePath = "";

                            // REV and SUM_URL must be direct children of SUM_INFO; deeper elements
                            // of those names are not found.
                            if ((revxml != null) && (urlxml != null))
                            {

                                XmlElement root = summaryXML.CreateElement(SUM_ROOT);
                                // The declaration is added before the root so it stays the first
                                // node of the saved file.
                                summaryXML.AppendChild(summaryXML.CreateXmlDeclaration("1.0", "utf-8", null));
                                // Required
                                appendElement(summaryXML, root, revxml, SUM_REV);
                                appendElement(summaryXML, root, urlxml, SUM_URL);
                                // Optional
                                dataFilePath = appendElement(summaryXML, root, summaryNode.SelectSingleNode(SUM_DATA), SUM_DATA);
                                // Only the file-name part of these values is used later. For
                                // example, a SUM_URL_SIGN of "sig/summary.xml.signed" names the
                                // signature file "summary.xml.signed" beside the summary.
                                summarySignFilePath = appendElement(summaryXML, root, summaryNode.SelectSingleNode(SUM_URL_SIGN), SUM_URL_SIGN);
                                dataSignFilePath = appendElement(summaryXML, root, summaryNode.SelectSingleNode(SUM_DATA_SIGN), SUM_DATA_SIGN);
                                // UPDATECONTROL
                                XmlNode updateControlNode = sourceXML.SelectSingleNode("//" + SUM_UPDATECONTROL_ROOT);
                                // UPDATECONTROL is searched for in the whole input, so it need not
                                // sit inside SUM_INFO.
                                if (updateControlNode != null)
                                {
                                    appendElement(summaryXML, root, updateControlNode.SelectSingleNode(SUM_FORMAT_VER), SUM_FORMAT_VER);
                                    appendElement(summaryXML, root, updateControlNode.SelectSingleNode(SUM_MWAIT_DAYS), SUM_MWAIT_DAYS);
                                    appendElement(summaryXML, root, updateControlNode.SelectSingleNode(SUM_MWAIT_C_DAYS), SUM_MWAIT_C_DAYS);
                                    appendElement(summaryXML, root, updateControlNode.SelectSingleNode(SUM_RETRY_D_HOURS), SUM_RETRY_D_HOURS);
                                    appendElement(summaryXML, root, updateControlNode.SelectSingleNode(SUM_RETRY_D_RATIO), SUM_RETRY_D_RATIO);
                                    appendElement(summaryXML, root, updateControlNode.SelectSingleNode(SUM_DAF), SUM_DAF);
                                    appendElement(summaryXML, root, updateControlNode.SelectSingleNode(SUM_CONTINUE), SUM_CONTINUE);
                                }
                                // The root is appended after the declaration and the comment after
                                // the root, giving the order declaration, root, comment.
                                summaryXML.AppendChild(root);
                                if (0 < commentStringBuild.Length)
                                {
                                    summaryXML.AppendChild(summaryXML.CreateComment(commentStringBuild.ToString()));
                                }
                                // In both web modes the summary goes to summaryFileName: chosen by
                                // dialog under /web, or set to web\<language>\Summary.xml under
                                // /webauto.
                                if (optionSelectFolder || optionWebLocal)
                                {
                                    if (!string.IsNullOrEmpty(dataFilePath))
                                    {
                                        dataZipFileName = Path.GetFileName(dataFilePath);
                                    }
                                    // Under /web this overwrites whatever file was picked in the
                                    // save dialog.
                                    summaryXML.Save(summaryFileName);
                                }
                                else
                                {
                                    // summary.xmlの作成
                                    summaryXML.Save(Path.Combine(outputPath, FILENAME_SUMMARY_XML));
                                }

                                // The signature is computed over the saved summary file, so it
                                // must follow the Save above. An empty SUM_URL_SIGN means no
                                // signature.
                                if (!string.IsNullOrEmpty(summarySignFilePath))
                                {
                                    string outputSignedName = Path.GetFileName(summarySignFilePath);
                                    if (optionSelectFolder || optionWebLocal)
                                    {
                                        var summaryPath = Path.GetDirectoryName(summaryFileName);
                                        // The summary signature goes next to the summary file,
                                        // under the file name taken from SUM_URL_SIGN.
                                        createSignFile(summaryFileName, Path.Combine(summaryPath, outputSignedName));
                                    }
                                    else
                                    {
                                        // summary.xmlに対する署名データの作成
                                        createSignFile(Path.Combine(outputPath, FILENAME_SUMMARY_XML), Path.Combine(outputPath, outputSignedName));
                                    }
                                }
                            }
                            else if (optionSelectFolder)
                            {
                                //システムにおける情報がない
                                DialogResult res = MessageBox.Show("The information for Summary.xml is missing in Input.xml.\n" + Path.GetFileName(summaryFileName) + " is not Created.", "Coution", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Warning, System.Windows.Forms.MessageBoxDefaultButton.Button2, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
                                // Cancel, the default button, stops the run. OK continues without
                                // a summary and without summary or data signatures, since their
                                // paths stay empty.
                                if (res == DialogResult.Cancel)
                                {
                                    //キャンセル以外なら何もしない
                                    return;
                                }
                                okSummary = false;
                            }
                        }
                    }
                    catch
                    {
                        System.Windows.Forms.MessageBox.Show("Execute this with administrators permission.");
                        return;
                    }

					// /wo removes every item whose expanded launch path is rooted but missing,
					// such as "%ProgramFiles%\App\a.exe" when that file is absent. It removes the
					// LaunchItem's parent from its own parent. It runs on sourceXML before the
					// areas are read, so removed items never reach the board.
					if (optionNotScheduled)
					{
						XmlNodeList launchItemList = sourceXML.SelectNodes(INPUT_LOUNCH_XPATH);
						foreach (XmlNode node in launchItemList)
						{
							string targetString = System.Environment.ExpandEnvironmentVariables(node.InnerText);
							// Path.GetPathRoot returns "" for a relative path such as
							// "notepad.exe", so only rooted paths are tested and relative ones are
							// kept.
							if ((Path.GetPathRoot(targetString) != "") && (!(File.Exists(targetString))))
							{
								XmlNode item = node.ParentNode;
								XmlNode area = item.ParentNode;
								area.RemoveChild(item);
							}
						}
					}

					// 背景画像ファイルをディレクトリにコピーする
					if (Directory.Exists(imageFilePath))
					{
						// Only top-level files are copied, overwriting any already in the output,
						// and Thumbs.db is skipped as in startZip. One failed copy stops the whole
						// run.
						string[] imageFileNames = Directory.GetFiles(imageFilePath);
						for (int i = 0; i < imageFileNames.Count(); ++i)
						{
							try
							{
								string srcFileName = Path.GetFileName(imageFileNames[i]);
								if (String.Compare(srcFileName, "Thumbs.db", true) == 0)
								{
									continue;
								}
								// Copies keep their file names, which is what ImageFile and
								// RTF_NAME values in the input refer to.
								File.Copy(imageFileNames[i], Path.Combine(outputPath, srcFileName), true);
							}
							catch
							{
								System.Windows.Forms.MessageBox.Show("Execute with administrators permission.");
								return;
							}
						}
					}
                    // MarketPlace URLの確認
                    setBackPanelName(sourceXML, localBoard, INPUT_BOARD_NAME, BACKPANEL_CAPTION_NAME);
                    // Each call copies one name from the input to the template and does nothing
                    // when either side lacks its element.
                    setBackPanelName(sourceXML, localBoard, INPUT_A_NAME, BACKPANEL_GETSETTINGS_NAME);
                    setBackPanelName(sourceXML, localBoard, INPUT_B_NAME, BACKPANEL_LAPTOPCENTER_NAME);
                    setBackPanelName(sourceXML, localBoard, INPUT_C_NAME, BACKPANEL_LAPTOPSERVICE_NAME);
                    setBackPanelName(sourceXML, localBoard, INPUT_D_NAME, BACKPANEL_FEATURED_NAME);
                    XmlNode mpNode = sourceXML.SelectSingleNode("//" + XML_MP_CURRENT);
                    // InnerText joins all descendant text, so any non-empty MarketPlace child
                    // triggers the checks. A failed check stops the whole run, silently in audit
                    // mode.
                    if (mpNode != null && mpNode.InnerText != "")
                    {
                        if (!setMPboard(mpNode, localBoard))
                        {
                            return;
                        }
                    }
					// ポータル エリアA
					XmlNodeList sourcePortalIcons = sourceXML.SelectNodes(INPUT_A_XPATH);
					// Area A is filled by position: the n-th AreaA fills the n-th template Item,
					// so the template's number of Items caps how many entries can be used.
					XmlNodeList targetPortalIcons = localBoard.SelectNodes(TARGET_A_XPATH);
					for (int index = 0; index < sourcePortalIcons.Count; ++index)
					{
						XmlNode sourcePortalIcon = sourcePortalIcons[index];
						// Past the last template Item the list returns null. That sends control to
						// the break below and drops the remaining AreaA entries.
						XmlElement gadgetItem = targetPortalIcons[index] as XmlElement;
                        try
                        {
                            // A template Item with no attributes also ends the loop at this point.
                            if (gadgetItem != null && targetPortalIcons[index].Attributes != null)
                            {
                                XmlAttributeCollection itemAttributes = targetPortalIcons[index].Attributes;
                                // An AreaA without Content leaves its Item untouched, so the
                                // cleanup after this loop may remove it.
                                if (sourcePortalIcon[XML_CONTENT] != null)	// エリアAの見出し(Content)設定があれば進む
                                {
                                    XmlNode contentNode;
                                    // The Content text is appended after any existing children of
                                    // the Item.
                                    contentNode = localBoard.CreateTextNode(sourcePortalIcon[XML_CONTENT].InnerText);
                                    gadgetItem.AppendChild(contentNode);
                                    XmlNode launch32Item = sourcePortalIcon.SelectSingleNode(XML_LAUNCH32);
                                    XmlNode launch64Item = sourcePortalIcon.SelectSingleNode(XML_LAUNCH64);
                                    XmlNode parameters32Item = sourcePortalIcon.SelectSingleNode(XML_PARAMETERS32);
                                    XmlNode parameters64Item = sourcePortalIcon.SelectSingleNode(XML_PARAMETERS64);
                                    XmlNode toolTipItem = sourcePortalIcon.SelectSingleNode(XML_TOOLTIP);
                                    if (launch32Item != null)
                                    {
                                        // For each value the input supplies, the template Item
                                        // must already carry the matching attribute. A missing
                                        // attribute throws, and the error is reported as a broken
                                        // input.xml.
                                        itemAttributes[XML_LAUNCH32].Value = replaceExchar(launch32Item.InnerText);
                                    }
                                    if (launch64Item != null)
                                    {
                                        itemAttributes[XML_LAUNCH64].Value = replaceExchar(launch64Item.InnerText);
                                    }
                                    if (parameters32Item != null)
                                    {
                                        itemAttributes[XML_PARAMETERS32].Value = parameters32Item.InnerText;
                                    }
                                    if (parameters64Item != null)
                                    {
                                        itemAttributes[XML_PARAMETERS64].Value = parameters64Item.InnerText;
                                    }
                                    if (toolTipItem != null)
                                    {
                                        // The template Item must have a ToolTip child for this
                                        // assignment to succeed.
                                        gadgetItem.SelectSingleNode(XML_TOOLTIP).InnerText = toolTipItem.InnerText;
                                    }
                                    // Every filled item gets a Condition of "AfterLaunch", so the
                                    // template Item must have that attribute too; unfilled items
                                    // keep the template's value.
                                    itemAttributes["Condition"].Value = "AfterLaunch";
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch
                        {
                            System.Windows.Forms.MessageBox.Show("input.xml may crushed");
                            return;
                        }
					}

					// エリア Aの余計なゲットイングスターテッドを消す
					for (int index = 0; index < targetPortalIcons.Count; ++index)
					{
						XmlAttributeCollection itemAttributes = targetPortalIcons[index].Attributes;
						// An Item is dropped when its second attribute is empty, so which
						// attribute decides depends on the attribute order in template.xml.
						if (itemAttributes[1].InnerText == "")
						{
							XmlNode parent = targetPortalIcons[index].ParentNode;
							parent.RemoveChild(targetPortalIcons[index]);
						}
					}

					// エリアB設定アイコン設定
					setIconGadget(imageFilePath, sourceXML, localBoard, INPUT_B_XPATH, TARGET_B_XPATH, null, null, null);
					// エリアC支援アイコン設定
					setIconGadget(imageFilePath, sourceXML, localBoard, INPUT_C_XPATH, TARGET_C_XPATH, WEBLINK_ICON, WEBLINK, null);
					// エリアD新製品アイコン設定
					setIconGadget(imageFilePath, sourceXML, localBoard, INPUT_D_XPATH, TARGET_D_XPATH, AFFILIATE_ICON2, AFFILIATE_ICON3, AFFILIATE_ICON1);
					// エリアE自由な情報エリア設定
					setIconGadget(imageFilePath, sourceXML, localBoard, INPUT_E_XPATH, TARGET_E_XPATH, WEBLINK, null, null);

					// アイコンがないガジェットを削除
					XmlNodeList iconDataList = localBoard.SelectNodes(TARGET_ICONDATA);
					// Removes each IconData with no text; setIconGadget leaves these behind for
					// source items without Content.
					foreach (XmlNode item in iconDataList)
					{
						if (item.InnerText == "")
						{
							XmlNode parent = item.ParentNode;
							parent.RemoveChild(item);
						}
					}

					// Saved into the installed language folder, or into the temporary folder that
					// the web modes zip next.
					localBoard.Save(Path.Combine(outputPath, FILENAME_INFO_XML));

					// /web puts the zip and its signature beside the chosen summary file, then
					// deletes the temporary folder; on failure it shows the exception text
					// instead.
					if (optionSelectFolder)
					{
						try
						{
							string summaryFolderPath = Path.GetDirectoryName(summaryFileName);
							string dataZipFilePath = Path.Combine(summaryFolderPath, dataZipFileName);
                            string summaryMessage = "";
                            if (okSummary)
                            {
                                summaryMessage = summaryFileName;
                            }
							startZip(outputPath, dataZipFilePath);
							if (!string.IsNullOrEmpty(dataSignFilePath))
							{
								string outputSignedName = Path.GetFileName(dataSignFilePath);
								createSignFile(dataZipFilePath, Path.Combine(summaryFolderPath, outputSignedName));
							}
							// The temporary folder is removed only after the zip and any signature
							// have been written.
							Directory.Delete(outputPath, true);
                            MessageBox.Show("SUCCESS:\n" + summaryMessage + "\n" + summaryFolderPath, "SUCCESS", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
						}
						catch (Exception ex)
						{
                            MessageBox.Show("ERROR:\n" + ex.ToString(), "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
						}
					}

                    if (optionWebLocal)
                    {
                        try
                        {
                            // /webauto replaces any earlier zip in the language's web folder. On
                            // failure it shows a message, and the loop moves on to the next
                            // language.
                            string boardDatFilePath = Path.Combine(boardDataOutputPath, dataZipFileName);
                            if (File.Exists(boardDatFilePath))
                            {
                                File.Delete(boardDatFilePath);
                            }
                            // The zip holds the board file and images gathered in the temporary
                            // folder.
                            startZip(outputPath, boardDatFilePath);
                            if (!string.IsNullOrEmpty(dataSignFilePath))
                            {
                                string outputSignedName = Path.GetFileName(dataSignFilePath);
                                createSignFile(boardDatFilePath, Path.Combine(boardDataOutputPath, outputSignedName));
                            }
                            Directory.Delete(outputPath, true);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("ERROR:\n" + ex.ToString(), "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
                        }
                    }
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message,
								"Error",
								System.Windows.Forms.MessageBoxButtons.OK,
								System.Windows.Forms.MessageBoxIcon.Error);
			}
        }
        /// <summary>
        /// Always appends the element, empty when childNode is null, and returns the copied text or
        /// "" so callers treat both as "not given". root[tagName] finds the first child of that
        /// name, which works because each tag is appended once. For example, input without DATA_URL
        /// gives &lt;DATA_URL /&gt; and returns "".
        /// </summary>
        public static string appendElement(XmlDocument summaryXML, XmlElement root, XmlNode childNode, string tagName)
        {
            string innerText = "";
            try
            {
                root.AppendChild(summaryXML.CreateElement(tagName));
                if (childNode != null)
                {
                    root[tagName].InnerText = childNode.InnerText;
                    innerText = childNode.InnerText;
                }
            }
            catch
            {
                innerText = "";
            }
            return innerText;
        }
        /// <summary>
        /// Handles /sign: the user picks any file, an output name is proposed, and createSignFile
        /// writes a Base64 RSA signature. Cancelling either dialog does nothing.
        /// </summary>
        public static void signFile()
        {
            using (Form winForm = new Form())
            {
                winForm.Visible = false;
                winForm.Activate();

                try
                {
                    var openSourceDialog = new OpenFileDialog();
                    openSourceDialog.Title = "Select the target file";
                    openSourceDialog.RestoreDirectory = true;
                    string sourceFilePath;
                    string singnFilePath;
                    if (openSourceDialog.ShowDialog(winForm) == DialogResult.OK)
                    {
                        sourceFilePath = openSourceDialog.FileName;
                    }
                    else
                    {
                        return;
                    }
                    var saveFileDialog = new SaveFileDialog();
                    string suggestedFileName = Path.GetFileName(sourceFilePath);
                    // For example, picking "BoardData.zip" proposes "BoardData.zip.signed".
                    suggestedFileName = suggestedFileName + ".signed";
                    saveFileDialog.FileName = suggestedFileName;
                    saveFileDialog.Title = "Select the preservation destination.";
                    saveFileDialog.RestoreDirectory = true;
                    if (saveFileDialog.ShowDialog(winForm) == DialogResult.OK)
                    {
                        singnFilePath = saveFileDialog.FileName;
                    }
                    else
                    {
                        return;
                    }
                    try
                    {
                        createSignFile(sourceFilePath, singnFilePath);
                        MessageBox.Show("SUCCESS:" + singnFilePath, "SUCCESS");
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error:\n" + ex.ToString(), "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }
            }
        }

        /// <summary>
        /// Handles /verify: the user picks a file and its signature. checksignature also returns
        /// false on any error, so an unreadable or non-Base64 signature shows FAILED too.
        /// </summary>
        public static void verifyFile()
        {
            using (Form winForm = new Form())
            {
                winForm.Visible = false;
                winForm.Activate();

                try
                {
                    var openSourceDialog = new OpenFileDialog();
                    openSourceDialog.Title = "Select the target file";
                    openSourceDialog.RestoreDirectory = true;
                    string sourceFilePath;
                    string singnFilePath;
                    if (openSourceDialog.ShowDialog(winForm) == DialogResult.OK)
                    {
                        sourceFilePath = openSourceDialog.FileName;
                    }
                    else
                    {
                        return;
                    }
                    var openSignDialog = new OpenFileDialog();
                    openSignDialog.Title = "Select the signature file";
                    openSignDialog.RestoreDirectory = true;
                    if (openSignDialog.ShowDialog(winForm) == DialogResult.OK)
                    {
                        singnFilePath = openSignDialog.FileName;
                    }
                    else
                    {
                        return;
                    }
                    try
                    {
                        bool isOk = checksignature(sourceFilePath, singnFilePath);
                        if (isOk)
                        {
                            MessageBox.Show("SUCCESS:\nTarget File: " + sourceFilePath + "\nSignature File: " + singnFilePath, "SUCCESS");
                        }
                        else
                        {
                            MessageBox.Show("FAILED:\nTarget File: " + sourceFilePath + "\nSignature File: " + singnFilePath, "FAILED");
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error:\n" + ex.ToString(), "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }
            }
        }

        /// <summary>
        /// Handles /zip. It warns about subfolders, which startZip leaves out, and about a missing
        /// board file, letting the user cancel at each warning. After zipping it can also sign the
        /// zip; cancelling that dialog keeps the zip already written.
        /// </summary>
        public static void zipFile()
        {
            using (Form winForm = new Form())
            {
                winForm.Visible = false;
                winForm.Activate();

                try
                {
                    var folderBrowserDialog = new FolderBrowserDialog();
                    folderBrowserDialog.Description = "Select the files for SOLVIMEX Board Updating are exist folder.";
                    string folderPath;
                    string filePath;
                    if (folderBrowserDialog.ShowDialog(winForm) == DialogResult.OK)
                    {
                        folderPath = folderBrowserDialog.SelectedPath;
                    }
                    else
                    {
                        return;
                    }
                    // サブフォルダがある場合の確認
                    if (!hasSubFolder(folderPath))
                    {
                        return;
                    }
                    // SOLVIMEX Board用のファイルが入っていなかったら
                    if (!checkSOLVIMEXBoardInfo(folderPath))
                    {
                        return;
                    }

                    var saveDialog = new SaveFileDialog();
                    saveDialog.DefaultExt = ".zip";
                    saveDialog.FileName = "BoardData.zip";
                    saveDialog.Filter = "Create ZIP file(BoardData.xml)|*.zip";
                    saveDialog.Title = "Select the preservation destination.";
                    saveDialog.RestoreDirectory = true;
                    if (saveDialog.ShowDialog(winForm) == DialogResult.OK)
                    {
                        filePath = saveDialog.FileName;
                    }
                    else
                    {
                        return;
                    }
                    try
                    {
                        // startZip replaces any file already at the chosen path.
                        startZip(folderPath, filePath);
                        MessageBox.Show("SUCCESS:\n" + folderPath + "\nto\n" + filePath, "SUCCESS");
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    // 署名データの発行
                    if (MessageBox.Show("Generate a digital signature？", "",
                                                                            MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                                                                            == DialogResult.Yes)
                    {
                        string signatureSaveFilePath = "";
                        var signatureSaveDialog = new SaveFileDialog();
                        signatureSaveDialog.FileName = "BoardData.zip.signed";
                        signatureSaveDialog.Title = "Select the preservation destination.";
                        signatureSaveDialog.RestoreDirectory = true;
                        // ファイルを保存、プラス署名データの作成
                        if (signatureSaveDialog.ShowDialog(winForm) == DialogResult.OK)
                        {
                            signatureSaveFilePath = signatureSaveDialog.FileName;
                            createSignFile(filePath, signatureSaveFilePath);
                        }
                        else
                        {
                            return;
                        }
                    }
                    return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error:\n" + ex.ToString(), "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }
            }
        }

        /// <summary>
        /// Handles /unzip: extracts each part of the chosen zip as a flat file into the chosen
        /// folder, overwriting files of the same name.
        /// </summary>
        public static void unzipFile()
        {
            using (Form winForm = new Form())
            {
                winForm.Visible = false;
                winForm.Activate();

                try
                {
                    var openSourceDialog = new OpenFileDialog();
                    openSourceDialog.FileName = "BoardData.zip";
                    openSourceDialog.Filter = "input Board Data ZIP file(BoardData.zip)|*.zip";
                    openSourceDialog.Title = "Select the target input.xml";
                    openSourceDialog.RestoreDirectory = true;
                    string sourceFilePath;
                    string exportFolderPath;
                    if (openSourceDialog.ShowDialog(winForm) == DialogResult.OK)
                    {
                        sourceFilePath = openSourceDialog.FileName;
                    }
                    else
                    {
                        return;
                    }

                    var folderBrowserDialog = new FolderBrowserDialog();
                    folderBrowserDialog.Description = "Select the extract folder.";
                    if (folderBrowserDialog.ShowDialog(winForm) == DialogResult.OK)
                    {
                        exportFolderPath = folderBrowserDialog.SelectedPath;
                    }
                    else
                    {
                        return;
                    }

                    try
                    {
                        startUnZip(exportFolderPath, sourceFilePath);
                        MessageBox.Show("SUCCESS:\n" + sourceFilePath + "\nto\n" + exportFolderPath, "SUCCESS");
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }

                    return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error:\n" + ex.ToString(), "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }
            }
        }

        /// <summary>
        /// Describes the /web, /webauto, /zip and /unzip switches in one message box.
        /// </summary>
        public static void showHelp()
        {
            MessageBox.Show("/web : Create summary.xml and BoardData.zip for SOLVIMEX Board Web Updating.\n"
                            + "/webauto : Output BoardData.zip for each language without asking path. \n"
                            + "/zip : Zip the data folder for SOLVIMEX Board Web Updating.\n"
                            + "/unzip : Extruct the zip file for SOLVIMEX Board Web Updating.", "Options", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Copies text from the first source match to the first target match. If either is missing,
        /// nothing changes and no error is raised.
        /// </summary>
        public static void setBackPanelName(XmlDocument sourceXML, XmlDocument localBoard, string sourcePath, string targetPath)
        {
            XmlElement sourceElement = sourceXML.SelectSingleNode(sourcePath) as XmlElement;
            XmlElement targetElement = localBoard.SelectSingleNode(targetPath) as XmlElement;
            if ((sourceElement != null) && (targetElement != null))
            {
                targetElement.InnerText = sourceElement.InnerText;
            }
        }

		/// <summary>
		/// Returns true when the folder exists or could be created. Returns false, after printing
		/// the path, when creation throws.
		/// </summary>
		public static bool directoryCheck(string pathString)
		{
			if (!System.IO.Directory.Exists(pathString))
			{
				try
				{
					System.IO.Directory.CreateDirectory(pathString);
				}
				catch
				{
					Console.WriteLine("Can not access the target path." + pathString);
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Returns the text of the child named tagName, or "" when the node has no element of that
		/// name; used to fill optional size and registry fields. The node must be an element, or
		/// the cast throws.
		/// </summary>
		public static string checkElementExist(XmlNode xmlNode, string tagName)
		{
			string getText = "";
			XmlElement xe = (XmlElement)xmlNode;
			XmlNodeList nodes = xe.GetElementsByTagName(tagName);
			if (0 < nodes.Count)
			{
				getText = xmlNode.SelectSingleNode(tagName).InnerText;
			}
			return getText;
		}

		/// <summary>
		/// Control characters are removed first so they cannot shield quotes from Trim; quotes and
		/// spaces are then trimmed from both ends only. For example, a quoted C:\Tools\app.exe
		/// followed by a space and a newline becomes C:\Tools\app.exe. Quotes or spaces inside the
		/// path stay.
		/// </summary>
		public static string replaceExchar(string param)
		{
			string getString = param;
			char[] charsToTrim = { '"', ' '};
			getString = getString.Replace("\n", "");
			getString = getString.Replace("\t", "");
			getString = getString.Replace("\r", "");
			getString = getString.Replace("\v", "");
			getString = getString.Trim(charsToTrim);
			return getString;
		}

		/// <summary>
		/// Writes the folder's top-level files, except Thumbs.db, as parts of a new package zip,
		/// replacing any file at zipFileName; subfolders are left out. As an Open Packaging
		/// container, the zip also gets a [Content_Types].xml entry.
		/// </summary>
		public static void startZip(string folderPath, string zipFileName)
		{
			FileInfo[] fiAry = new DirectoryInfo(folderPath).GetFiles();
			using (Package package = Package.Open(zipFileName, FileMode.Create))
			{
				foreach (FileInfo fi in fiAry)
				{
					if (0 == String.Compare(fi.Name, "Thumbs.db", true))
					{
						continue;
					}
					using (FileStream fStream = File.OpenRead(fi.FullName))
					{
						try
						{
							// Each part is named from the bare file name, so the package stays
							// flat and startUnZip can rebuild each name from the last URI segment.
							Uri partUri = PackUriHelper.CreatePartUri(new Uri(System.IO.Path.GetFileName(fi.FullName), UriKind.Relative));
							PackagePart packagePart = package.CreatePart(partUri, "application/octet-stream");
							CopyStream(fStream, packagePart.GetStream());
						}
						catch (Exception ex)
						{
							throw ex;
						}
					}
				}
			}
		}

        /// <summary>
        /// Returns false only when the board file is missing and the user picks Cancel, which is
        /// the default button.
        /// </summary>
        public static bool checkSOLVIMEXBoardInfo(string folderPath)
        {
            bool isContinue = true;
            if (!File.Exists(Path.Combine(folderPath, FILENAME_INFO_XML)))
            {
                DialogResult res = MessageBox.Show("SolvimexGadgetInfo.xml does Not exist in the folder.\n"
                                                        + "Created ZIP is NOT applicable to SOLVIMEX Board Web Updating.",
                                                        "", System.Windows.Forms.MessageBoxButtons.OKCancel,
                                                        System.Windows.Forms.MessageBoxIcon.Warning,
                                                        System.Windows.Forms.MessageBoxDefaultButton.Button2,
                                                        System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
                if (res == DialogResult.Cancel)
                {
                    //キャンセル以外なら何もしない
                    isContinue = false;
                }
            }
            return isContinue;
        }

        /// <summary>
        /// Returns true when there are no subfolders or the user accepts that they will be left
        /// out, and false when the user cancels.
        /// </summary>
        public static bool hasSubFolder(string folderPath)
        {
            bool isContinue = true;
            DirectoryInfo di = new DirectoryInfo(folderPath);
            DirectoryInfo[] dis = di.GetDirectories();
            if (0 < dis.Count())
            {
                DialogResult res = MessageBox.Show("Subfolder(s) exists in the folder, NOT contained in ZIP.",
                                                        "", System.Windows.Forms.MessageBoxButtons.OKCancel,
                                                        System.Windows.Forms.MessageBoxIcon.Warning,
                                                        System.Windows.Forms.MessageBoxDefaultButton.Button2,
                                                        System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
                if (res == DialogResult.Cancel)
                {
                    //キャンセル以外なら何もしない
                    isContinue = false;
                }
            }
            return isContinue;
        }

        /// <summary>
        /// Does nothing, without a message, when the zip does not exist.
        /// </summary>
        public static void startUnZip(string folderPath, string zipFileName)
        {
            if (File.Exists(zipFileName))
            {
                using (Package package = Package.Open(zipFileName))
                {
                    foreach (PackagePart part in package.GetParts())
                    {
                        Uri u = part.Uri;
                        // The last URI segment is unescaped, so a part stored as "/my%20pic.png"
                        // is written as "my pic.png" directly in folderPath.
                        string exportPath = System.IO.Path.Combine(folderPath, Uri.UnescapeDataString(System.IO.Path.GetFileName(u.ToString())));
                        try
                        {
                            using (var fStream = new FileStream(exportPath, FileMode.Create))
                            {
                                CopyStream(part.GetStream(), fStream);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Copies in 1000-byte chunks until Read returns 0, writing only the bytes actually read
		/// each time; flushing and closing the target are left to the caller.
		/// </summary>
		private static void CopyStream(Stream source, Stream target)
		{
			const int bufSize = 1000;
			byte[] buf = new byte[bufSize];
			int bytesRead = 0;
			while (0 < (bytesRead = source.Read(buf, 0, bufSize)))
			{
				target.Write(buf, 0, bytesRead);
			}
		}

		/// <summary>
		/// Six built-in names, compared ignoring case, skip the check. Any other name must exist in
		/// imageDir; otherwise a FileNotFoundException travels up through setIconGadget to Main and
		/// stops the run.
		/// </summary>
		public static void checkImageFile(string imageDir, string fileName)
		{
			if (0 == String.Compare(fileName, "manual", true) ||
				0 == String.Compare(fileName, "help", true) ||
				0 == String.Compare(fileName, "web01", true) ||
				0 == String.Compare(fileName, "web02", true) ||
				0 == String.Compare(fileName, "web03", true) ||
				0 == String.Compare(fileName, "support", true))
			{
				return;
			}
			string srcImageFile = Path.Combine(imageDir, fileName);
			if (!File.Exists(srcImageFile))
			{
				throw new FileNotFoundException(String.Format("File [{0}] does not exist in [{1}]", fileName, imageDir));
			}
		}

		/// <summary>
		/// For each source item, appends an IconData under the first GadgetSettings that
		/// targetXPath matches; a missing target throws when the first item is appended. Items
		/// without Content stay as empty IconData for Main to remove. Children are copied in source
		/// order by name, unknown names are ignored, and then Background, LaunchItem64 and Type are
		/// completed.
		/// </summary>
		public static void setIconGadget(string imageDir, XmlDocument sourceXML, XmlDocument targetXML,
			string sourceXPath, string targetXPath,
			string ClassNameA, string ClassNameB, string ClassNameC)
		{
			XmlNodeList sourceIconList = sourceXML.SelectNodes(sourceXPath);
			XmlNode targetRootIconInfo = targetXML.SelectSingleNode(targetXPath);
			for (int i = 0; i < sourceIconList.Count; i++)
			{
				XmlElement iconDataElement = targetXML.CreateElement("IconData");
				XmlNode iconElement = targetRootIconInfo.AppendChild(iconDataElement);
				// Without Content the child loop is skipped, so even an ImageFile in that item is
				// not checked.
				if ((sourceIconList[i].SelectSingleNode(XML_CONTENT) != null))
				{
					foreach (XmlNode child in sourceIconList[i])
					{
						switch (child.Name)
						{
							case "No":
								{
									XmlNode rootNo = iconElement.AppendChild(targetXML.CreateElement(child.Name));
									rootNo.InnerText = child.InnerText;
								}
								break;
							case "Type":
								{
									XmlNode rootType = iconElement.AppendChild(targetXML.CreateElement(child.Name));
									// Only the exact strings "B" and "C" select the second and
									// third names; lowercase or any other value falls back to
									// ClassNameA.
									if (child.InnerText == "B")
									{
										rootType.InnerText = ClassNameB;
									}
									else if (child.InnerText == "C")
									{
										rootType.InnerText = ClassNameC;
									}
									else
									{
										rootType.InnerText = ClassNameA;
									}
								}
								break;
							case XML_CONTENT:
								{
									XmlNode rootContent = iconElement.AppendChild(targetXML.CreateElement(child.Name));
									rootContent.InnerText = child.InnerText;
								}
								break;
							case XML_LAUNCH32:
								{
									XmlNode rootLaunch = iconElement.AppendChild(targetXML.CreateElement(child.Name));
									// Launch paths are cleaned by replaceExchar; parameters below
									// are copied as given.
									rootLaunch.InnerText = replaceExchar(child.InnerText);
								}
								break;
							case XML_PARAMETERS32:
								{
									XmlNode rootParameters = iconElement.AppendChild(targetXML.CreateElement(child.Name));
									// Only "n/a" and "N/A" count as no parameters; the element is
									// still written, but empty.
									if ((child.InnerText != "n/a") && (child.InnerText != "N/A"))
									{
										rootParameters.InnerText = child.InnerText;
									}
								}
								break;
							case XML_LAUNCH64:
								{
									XmlNode rootLaunch64 = iconElement.AppendChild(targetXML.CreateElement(child.Name));
									rootLaunch64.InnerText = replaceExchar(child.InnerText);
								}
								break;
							case XML_PARAMETERS64:
								{
									XmlNode rootParameters64 = iconElement.AppendChild(targetXML.CreateElement(child.Name));
									if ((child.InnerText != "n/a") && (child.InnerText != "N/A"))
									{
										rootParameters64.InnerText = child.InnerText;
									}
								}
								break;
							case "ImageFile":
								{
									XmlNode rootImageFile = iconElement.AppendChild(targetXML.CreateElement(child.Name));
									rootImageFile.InnerText = child.InnerText;
									// The file is checked right after being named here, so a
									// missing image aborts the whole run, not just this icon.
									checkImageFile(imageDir, rootImageFile.InnerText);
								}
								break;
							case XML_TOOLTIP:
								{
									XmlNode rootTool = iconElement.AppendChild(targetXML.CreateElement(child.Name));
									rootTool.InnerText = child.InnerText;
								}
								break;
							case "RTF_NAME":
								{
									// RTF_NAME builds one RTF element, taking RTF_HEIGHT and
									// RTF_WIDTH from sibling elements, empty when absent. Those
									// siblings fall to the default case when met on their own, so
									// they are not copied twice.
									XmlElement rootRTF = targetXML.CreateElement("RTF");
									rootRTF.AppendChild(targetXML.CreateElement("Name"));
									rootRTF.AppendChild(targetXML.CreateElement(XML_MP_HEIGHT));
									rootRTF.AppendChild(targetXML.CreateElement(XML_MP_WIDTH));
									rootRTF["Name"].InnerText = child.InnerText;
									rootRTF[XML_MP_HEIGHT].InnerText = checkElementExist(sourceIconList[i], "RTF_HEIGHT");
									rootRTF[XML_MP_WIDTH].InnerText = checkElementExist(sourceIconList[i], "RTF_WIDTH");
									iconElement.AppendChild(rootRTF);
									checkImageFile(imageDir, rootRTF["Name"].InnerText);
								}
								break;
							case "WEBSLICE_URL":
								{
									// Same shape as RTF, but for a WebSlice URL, which is not
									// checked for existence.
									XmlElement rootWeb = targetXML.CreateElement("WebSlice");
									rootWeb.AppendChild(targetXML.CreateElement(XML_MP_URL));
									rootWeb.AppendChild(targetXML.CreateElement(XML_MP_HEIGHT));
									rootWeb.AppendChild(targetXML.CreateElement(XML_MP_WIDTH));
									rootWeb[XML_MP_URL].InnerText = child.InnerText;
									rootWeb[XML_MP_HEIGHT].InnerText = checkElementExist(sourceIconList[i], "WEBSLICE_HEIGHT");
									rootWeb[XML_MP_WIDTH].InnerText = checkElementExist(sourceIconList[i], "WEBSLICE_WIDTH");
									iconElement.AppendChild(rootWeb);
								}
								break;
							case "REG_KEY":
								{
									// REG_KEY gathers REG_VALUENAME, REG_VALUE and REG_ACTION from
									// its siblings into one ShowRegistry element, each empty when
									// absent.
									XmlElement rootReg = targetXML.CreateElement("ShowRegistry");
									rootReg.AppendChild(targetXML.CreateElement("Key"));
									rootReg.AppendChild(targetXML.CreateElement("ValueName"));
									rootReg.AppendChild(targetXML.CreateElement("Value"));
									rootReg.AppendChild(targetXML.CreateElement("Action"));
									rootReg["Key"].InnerText = child.InnerText;
									rootReg["ValueName"].InnerText = checkElementExist(sourceIconList[i], "REG_VALUENAME");
									rootReg["Value"].InnerText = checkElementExist(sourceIconList[i], "REG_VALUE");
									rootReg["Action"].InnerText = checkElementExist(sourceIconList[i], "REG_ACTION");
									iconElement.AppendChild(rootReg);
								}
								break;
							default:
								break;
						}
					}
					{
						// Background is always "false" and comes after the copied children.
						XmlNode backgroundNode = iconElement.AppendChild(targetXML.CreateElement("Background"));
						backgroundNode.InnerText = "false";
						{
							XmlNode rootLaunch64 = iconElement.SelectSingleNode(XML_LAUNCH64);
							// Guarantees a LaunchItem64 element, empty when the input gave none.
							if (rootLaunch64 == null)
							{
								iconElement.AppendChild(targetXML.CreateElement(XML_LAUNCH64));
							}
							{
								XmlNode rootType = iconElement.SelectSingleNode("Type");
								// A Type is added only when the input gave none and a default
								// class name exists, so area B items without a Type get none.
								if ((rootType == null) && (ClassNameA != null))
								{
									XmlNode rootclass = iconElement.AppendChild(targetXML.CreateElement("Type"));
									rootclass.InnerText = ClassNameA;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Hashes the whole file with MD5, signs the hash with RSA PKCS#1 v1.5 using PRIVATE_KEY,
		/// and writes the signature as one Base64 string with no newline, replacing any existing
		/// file. checksignature reads this same format.
		/// </summary>
		private static void createSignFile(string filePath, string signFilePath)
		{
			// produce MD5 Hash
			byte[] hashed;
			using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				MD5 MD5hash = new MD5CryptoServiceProvider();
				hashed = MD5hash.ComputeHash(stream);
			}

			// produce RSA Signature
			RSACryptoServiceProvider RSAKey = new RSACryptoServiceProvider();
			// The XML string supplies the full key pair, which the formatter needs in order to
			// sign.
			RSAKey.FromXmlString(PRIVATE_KEY);
			RSAPKCS1SignatureFormatter sigFormatter = new RSAPKCS1SignatureFormatter(RSAKey);
			sigFormatter.SetHashAlgorithm("MD5");
			byte[] sig = sigFormatter.CreateSignature(hashed);
			string outString = Convert.ToBase64String(sig);
			// output sig file
			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(signFilePath))
			{
				sw.Write(outString);
				if (sw != null)
				{
					sw.Close();
				}
			}
		}

        /// <summary>
        /// In audit mode the message is suppressed, but setMPboard still returns false, so the run
        /// stops without notice.
        /// </summary>
        private static void showMPboardError(string detail)
        {
            if (!isAuditMode)
            {
                MessageBox.Show("The information on the SOLVIMEX Market Place is insufficient.\n\n" + detail + "\n\nThis processing is stopped.", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Checks the six MarketPlace fields in a fixed order and stops at the first blank one. The
        /// page size must be an integer from 100 to 2000 inclusive: "2000" passes, "99" fails the
        /// range check and "abc" fails parsing. The template is changed only after all checks pass.
        /// </summary>
        private static bool setMPboard(XmlNode mpNode, XmlDocument localBoard)
        {
            XmlNode url = mpNode.SelectSingleNode(XML_MP_URL);
            XmlNode boardName = mpNode.SelectSingleNode(XML_MP_BOARDNAME);
            XmlNode height = mpNode.SelectSingleNode(XML_MP_HEIGHT);
            XmlNode width = mpNode.SelectSingleNode(XML_MP_WIDTH);
            XmlNode thumbnail = mpNode.SelectSingleNode(XML_MP_THUMB_FILE);
            XmlNode boardIcon = mpNode.SelectSingleNode(XML_MP_ICON_FILE);

            if (thumbnail == null || thumbnail.InnerText == "")
            {
                showMPboardError("The Market Place board thumbnail image cell is blank.");
                return false;
            }
            if (boardIcon == null || boardIcon.InnerText == "")
            {
                showMPboardError("Icon of The Market Place board button cell is blank.");
                return false;
            }
            if (url == null || url.InnerText == "")
            {
                showMPboardError("URL of The Market Place cell is blank.");
                return false;
            }
            if (boardName == null || boardName.InnerText == "")
            {
                showMPboardError("Name of The Market Place board cell is blank.");
                return false;
            }
            if (height == null || height.InnerText == "")
            {
                showMPboardError("The Market Place Page Height cell is blank.");
                return false;
            }
            if (width == null || width.InnerText == "")
            {
                showMPboardError("The Market Place Page Width cell is blank.");
                return false;
            }

            try
            {
                // Parse failures, including values too large for an int, land in the catch below
                // as an inaccurate page size.
                int heightTest = int.Parse(height.InnerText);
                int widthTest = int.Parse(width.InnerText);
                if ((heightTest < 100) || (heightTest > 2000))
                {
                    showMPboardError("Page Height of The Market Place needs to be from 100 to 2000.");
                    return false;
                }
                if ((widthTest < 100) || (widthTest > 2000))
                {
                    showMPboardError("Page Width of The Market Place needs to be from 100 to 2000.");
                    return false;
                }
            }
            catch
            {
                showMPboardError("The Market Place page size(Heigh,Width) is inaccurate.");
                return false;
            }

            // ここでDOM処理
            XmlNode marketPlaceRoot = localBoard.SelectSingleNode(@"//"+XML_MP_CURRENT);
            // Reuses the template's first MarketPlace element when present, or else adds one at
            // the end of the root element; new children go after any it already had.
            if (marketPlaceRoot == null)
            {
                XmlElement marketPlaceElement = localBoard.CreateElement(XML_MP_CURRENT);
                marketPlaceRoot = localBoard.DocumentElement.AppendChild(marketPlaceElement);
            }
            XmlNode urlNodeTag = localBoard.CreateNode("element", XML_MP_URL, localBoard.NamespaceURI);
            urlNodeTag.InnerText = url.InnerText;
            marketPlaceRoot.AppendChild(urlNodeTag);
            XmlNode boardNodeTag = localBoard.CreateNode("element", XML_MP_BOARDNAME, localBoard.NamespaceURI);
            boardNodeTag.InnerText = boardName.InnerText;
            marketPlaceRoot.AppendChild(boardNodeTag);
            XmlNode heightNodeTag = localBoard.CreateNode("element", XML_MP_HEIGHT, localBoard.NamespaceURI);
            heightNodeTag.InnerText = height.InnerText;
            marketPlaceRoot.AppendChild(heightNodeTag);
            XmlNode widthNodeTag = localBoard.CreateNode("element", XML_MP_WIDTH, localBoard.NamespaceURI);
            widthNodeTag.InnerText = width.InnerText;
            marketPlaceRoot.AppendChild(widthNodeTag);
            XmlNode thumnailTag = localBoard.CreateNode("element", XML_MP_THUMB_FILE, localBoard.NamespaceURI);
            thumnailTag.InnerText = thumbnail.InnerText;
            marketPlaceRoot.AppendChild(thumnailTag);
            XmlNode iconTag = localBoard.CreateNode("element", XML_MP_ICON_FILE, localBoard.NamespaceURI);
            iconTag.InnerText = boardIcon.InnerText;
            marketPlaceRoot.AppendChild(iconTag);

            return true;
        }
		/// <summary>
		/// Reads the Base64 signature, hashes the file with MD5 and verifies against PUBLIC_KEY.
		/// Any exception, such as a missing file or invalid Base64, yields false.
		/// Convert.FromBase64String skips whitespace, so a trailing newline in the signature file
		/// is accepted.
		/// </summary>
		private static bool checksignature(string filePath, string signPath)
		{
			bool is_valid = false;
			try
			{
				byte[] signature;
				using (StreamReader sr = new StreamReader(signPath))
				{
					string buf = sr.ReadToEnd();
					if (sr != null)
					{
						sr.Close();
					}
					signature = System.Convert.FromBase64String(buf);
				}
				byte[] hashed;
				using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
				{
					MD5 MD5hash = new MD5CryptoServiceProvider();
					hashed = MD5hash.ComputeHash(stream);
				}

				RSACryptoServiceProvider RSAKey = new RSACryptoServiceProvider();
				RSAKey.FromXmlString(PUBLIC_KEY);
				RSAPKCS1SignatureDeformatter sigDeformatter = new RSAPKCS1SignatureDeformatter(RSAKey);
				sigDeformatter.SetHashAlgorithm("MD5");
				// Any change to the file's bytes changes the hash, so verification then returns
				// false.
				is_valid = sigDeformatter.VerifySignature(hashed, signature);
				return is_valid;
			}
			catch
			{
				return false;
			}
		}
        #endregion
    }
}
