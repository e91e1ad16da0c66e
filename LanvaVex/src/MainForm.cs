/*
 * Runs the main window: it lays out the input fields and a table with one row per supported
 * update, then drives two background workers. A search checks the serial and card path, reads the
 * card on the UI thread and fills each row with the card version. It then calls
 * UpdateSearcher.Search on a worker, and rows whose card version is older than the one found go
 * into _ToUpdate. An update run, on the second worker, downloads and verifies each listed update
 * over FTP, copies it to the card and writes its unlock code. Both workers report to one progress
 * handler, and the buttons stay disabled while either runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BralaNix;
using LanvaVex.Config;
using LanvaVex.Properties;

namespace LanvaVex
{
    /// <summary>
    /// The main window: reads the card, searches its updates and installs them, activates an
    /// option, ejects the card.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Row status icons shared by all rows: update available, installed, failed.
        /// </summary>
        private static readonly Image s_Available = SystemIcons.Exclamation.ToBitmap();
        private static readonly Image s_Done = SystemIcons.Information.ToBitmap();
        private static readonly Image s_Failed = SystemIcons.Error.ToBitmap();

        internal readonly TextBox _Serial = new TextBox();
        internal readonly TextBox _SDPath = new TextBox();
        private readonly TextBox _Cliente = new TextBox();
        private readonly TextBox _PIva = new TextBox();
        private readonly TextBox _PostalCode = new TextBox();
        private readonly TextBox _CountryCode = new TextBox();
        private readonly CheckBox _Didattica = new CheckBox();
        private readonly ComboBox _Langs = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        internal readonly Button _Search = new Button();
        internal readonly Button _Update = new Button();
        internal readonly Label _StatusLine = new Label();
        private readonly ProgressBar _Progress = new ProgressBar();
        private readonly ToolTip _Tips = new ToolTip();
        /// <summary>
        /// Maps each control to its text ID, so RefreshTexts can relabel every placed control after
        /// a language change.
        /// </summary>
        private readonly Dictionary<Control, string> _Texts = new Dictionary<Control, string>();
        internal readonly Dictionary<UpdateType, UpdateTableRow> _Rows = new Dictionary<UpdateType, UpdateTableRow>();
        private readonly UpdateTablehelper _Table = new UpdateTablehelper();
        private readonly BackgroundWorker _SearchWorker = new BackgroundWorker { WorkerReportsProgress = true };
        private readonly BackgroundWorker _UpdateWorker = new BackgroundWorker { WorkerReportsProgress = true };
        /// <summary>
        /// Filled by SearchCompleted and cleared by each new search; OnUpdate hands the worker a
        /// copy.
        /// </summary>
        private readonly List<UpdateType> _ToUpdate = new List<UpdateType>();
        /// <summary>
        /// Set by OnSearch and read by both workers and the handlers. It stays null until the first
        /// search passes its checks, which OnUpdate relies on.
        /// </summary>
        private SDHelper _SDHelper;
        private string _SerialN;
        private string _SDRoot;

        public MainForm()
        {
            Text = "LanvaVex";
            string[] fields = { "IDS_SERIAL", "IDS_SDPATH", "IDS_CUSTOMER", "IDS_VATNUMBER", "IDS_POSTALCODE", "IDS_COUNTRYCODE" };
            TextBox[] boxes = { _Serial, _SDPath, _Cliente, _PIva, _PostalCode, _CountryCode };
            // Rows are 28 pixels apart: the six fields sit at y 10 to 150, then the check box at
            // 178 and the language list at 206.
            for (int i = 0; i < fields.Length; i++)
            {
                Place(new Label(), 10, 10 + 28 * i, 140, fields[i]);
                Place(boxes[i], 160, 10 + 28 * i, 220, null);
            }
            Place(_Didattica, 160, 178, 220, "IDS_TRAINING");
            Place(new Label(), 10, 206, 140, "IDS_LANGUAGE");
            Place(_Langs, 160, 206, 220, null);
            Place(_Search, 400, 10, 140, "IDS_SEARCH").Click += OnSearch;
            Place(_Update, 400, 38, 140, "IDS_UPDATE").Click += OnUpdate;
            Place(new Button(), 400, 66, 140, "IDS_ACTIVATE").Click += OnActivate;
            Place(new Button(), 400, 94, 140, "IDS_EJECT").Click += OnEject;
            Place(new Label(), 230, 248, 120, "IDS_TABLE_CURRENT");
            Place(new Label(), 360, 248, 145, "IDS_TABLE_NEXT");

            // One table row per supported update. With six types the rows sit at 276 to 416, so y
            // ends at 444, the status line at 454, the progress bar at 482, and the window is 514
            // high.
            int y = 276;
            foreach (UpdateType type in ConfigurationFactory.GetInstance().GetSupportedUpdates())
            {
                var row = new UpdateTableRow { ID = type, Title = Place(new Label(), 10, y, 210, null), CurrentVersion = Place(new Label(), 230, y, 120, null), UpdateVersion = Place(new Label(), 360, y, 145, null), Status = Place(new PictureBox { SizeMode = PictureBoxSizeMode.Zoom }, 510, y, 22, null) };
                _Table.AddRow(row);
                _Rows[type] = row;
                y += 28;
            }
            Place(_StatusLine, 10, y + 10, 580, null);
            Place(_Progress, 10, y + 38, 580, null);
            ClientSize = new Size(600, y + 70);

            _Langs.Items.Add("Default");
            // Empty names are skipped. "Default" always comes first and matches the default of the
            // Lang setting.
            foreach (string name in Lang.GetSupportedLangs())
            {
                if (name != "") _Langs.Items.Add(name);
            }
            _Langs.SelectedItem = Settings.Default.Lang;
            // Subscribed after the saved choice is selected, so setting SelectedItem at start-up
            // does not call Lang.ChangeLanguage.
            _Langs.SelectedIndexChanged += OnLanguage;
            RefreshTexts();

            _SearchWorker.DoWork += SearchWork;
            _SearchWorker.ProgressChanged += OnProgress;
            _SearchWorker.RunWorkerCompleted += SearchCompleted;
            _UpdateWorker.DoWork += UpdateWork;
            _UpdateWorker.ProgressChanged += OnProgress;
            // An update run only re-enables the buttons at its end; per-type results arrive
            // through OnProgress.
            _UpdateWorker.RunWorkerCompleted += (s, e) => SetBusy(false);
        }

        private T Place<T>(T control, int x, int y, int width, string textId) where T : Control
        {
            // Every control gets the same height of 22, and a null textId leaves the text to be
            // set elsewhere.
            control.SetBounds(x, y, width, 22);
            if (textId != null) _Texts[control] = textId;
            Controls.Add(control);
            return control;
        }

        private void RefreshTexts()
        {
            foreach (KeyValuePair<Control, string> text in _Texts)
            {
                text.Key.Text = Lang.GetLangString(text.Value);
            }
        }

        private void SetBusy(bool busy)
        {
            _Search.Enabled = !busy;
            _Update.Enabled = !busy;
        }

        private void Tell(string text, MessageBoxIcon icon)
        {
            MessageBox.Show(this, text, Text, MessageBoxButtons.OK, icon);
        }

        private void OnSearch(object sender, EventArgs e)
        {
            _SerialN = UpdateSearcher.CleanInput(_Serial.Text);
            _SDRoot = _SDPath.Text;
            if (_SerialN == "")
            {
                Tell(Lang.GetLangString("IDS_NOSERIAL"), MessageBoxIcon.Warning);
                return;
            }
            if (!Directory.Exists(_SDRoot))
            {
                Tell(Lang.GetLangString("IDS_NOSD"), MessageBoxIcon.Warning);
                return;
            }

            // The card is read here on the UI thread, and SdCardManager keeps only content whose
            // Read succeeded.
            _SDHelper = new SDHelper(new SdCardManager(_SDRoot));
            foreach (UpdateType type in _Rows.Keys)
            {
                // Each row is reset with the card version, "---" as the fallback text and "---" as
                // the next version, so results of an earlier search don't linger.
                _Table.InitRow(type, _Rows[type].Title.Text, _SDHelper.GetVersion(type, "---"), "---", null, null);
            }
            _Table.ShowRow(UpdateType.FWACIRGA, _SDHelper.IsRefrIdUpdateSupported());
            _ToUpdate.Clear();
            // Disabling both buttons keeps a second RunWorkerAsync off a busy worker, which would
            // throw InvalidOperationException.
            SetBusy(true);
            _SearchWorker.RunWorkerAsync();
        }

        private void SearchWork(object sender, DoWorkEventArgs e)
        {
            var status = new SearchStatus(Lang.GetLangString("IDS_SEARCHING"), StatusValues.RUNNING, 0);
            _SearchWorker.ReportProgress(status.m_Progress, status);
            var versions = new Dictionary<UpdateType, string>();
            string langs = "";
            // e.Result is set only on success, and SearchCompleted reads a null result as a failed
            // search.
            if (UpdateSearcher.Search(_SerialN, ref versions, ref langs))
            {
                e.Result = new object[] { versions, langs };
            }
        }

        private void SearchCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SetBusy(false);
            object[] result = e.Result as object[];
            if (result == null)
            {
                _StatusLine.Text = Lang.GetLangString("IDS_SEARCHFAILED");
                Tell(_StatusLine.Text, MessageBoxIcon.Error);
                return;
            }
            var versions = (Dictionary<UpdateType, string>)result[0];
            foreach (KeyValuePair<UpdateType, string> next in versions)
            {
                _Table.SetUpdateVersion(next.Key, next.Value);
                // A type is marked only when the card has that content and its version is lower,
                // e.g. card 2.9.15 against "2.10.0" gives -1. Types missing from the card still
                // show the found version but are not queued.
                if (_SDHelper.HasVersion(next.Key) && _SDHelper.CompareVersion(next.Key, next.Value) < 0)
                {
                    _Table.SetStatus(next.Key, s_Available);
                    _ToUpdate.Add(next.Key);
                }
            }
            // The status line shows the card's language and the language list returned by the
            // search.
            _StatusLine.Text = string.Format(Lang.GetLangString("IDS_LANGS"), _SDHelper.GetSDLanguage(), result[1]);
        }

        private void OnUpdate(object sender, EventArgs e)
        {
            if (_SDHelper == null) return;
            SetBusy(true);
            // The copy freezes the list for this run, independent of later Clear and Add calls on
            // _ToUpdate.
            _UpdateWorker.RunWorkerAsync(new List<UpdateType>(_ToUpdate));
        }

        private void UpdateWork(object sender, DoWorkEventArgs e)
        {
            // Runs once per update run, before any type is installed.
            new DranovexManager().InitDranovexSD(_SerialN, _SDRoot);
            foreach (UpdateType type in (List<UpdateType>)e.Argument)
            {
                _Table.ResetStatusSafe(type);
                // Types are installed in list order. A failed type reports ERROR and the loop goes
                // on with the next one.
                string error = Install(type);
                _UpdateWorker.ReportProgress(100, new UpdateProgress(error ?? Lang.GetLangString("IDS_OPERATIONOK"), error == null ? StatusValues.OK : StatusValues.ERROR, type));
            }
        }

        /// <summary>
        /// Downloads, checks and copies one update onto the card, then writes its unlock code.
        /// </summary>
        /// <returns>null when done, else the message for the user.</returns>
        private string Install(UpdateType type)
        {
            FTP ftp = new FTP();
            // Download percentages are reported without user state, so OnProgress moves only the
            // bar.
            ftp.FtpDownloadProgress += percent => _UpdateWorker.ReportProgress(percent);
            // Connect is tried with true first; if it succeeds but CheckActivePassiveConnection
            // fails, it reconnects with false. A result of 0 means connected, 2 maps to the retry
            // message, and any other non-zero value to a connection failure.
            int connected = ftp.Connect(Settings.Default.FtpServer, Settings.Default.FtpUser, Settings.Default.FtpPassword, true);
            if (connected == 0 && !ftp.CheckActivePassiveConnection())
            {
                connected = ftp.Connect(Settings.Default.FtpServer, Settings.Default.FtpUser, Settings.Default.FtpPassword, false);
            }
            if (connected != 0)
            {
                return Lang.GetLangString(connected == 2 ? "IDS_FTPRETRY" : "IDS_SERVERCONNECTIONFAILED");
            }
            string error = Download(ftp, type);
            // The connection is closed before the result is checked, so it is closed on both
            // download outcomes.
            ftp.Close();
            if (error != null) return error;

            // The unlock code is fetched only after the files are on the card. The reserved marker
            // value and an empty code each end the install with their own message.
            string cc = UpdateSearcher.GetCC(_SerialN, type);
            if (cc == "!!__KONSERIE__!!") return Lang.GetLangString("IDS_KONSERIE");
            if (cc == "") return Lang.GetLangString("IDS_NOCODE");
            return _SDHelper.WriteCC(type, _SDRoot, cc) ? null : Lang.GetLangString("IDS_CANTSAVE");
        }

        private string Download(FTP ftp, UpdateType type)
        {
            string folder = UpdateSearcher.GetFtpAddress(type);
            string staging = Path.Combine(Path.GetTempPath(), "LanvaVex_" + folder);
            // A per-type staging folder is rebuilt empty so files from an earlier run are not
            // copied again.
            if (Directory.Exists(staging)) Directory.Delete(staging, true);
            Directory.CreateDirectory(staging);

            string index = Path.Combine(staging, "index.md5");
            if (!ftp.Download(folder + "/index.md5", index)) return Lang.GetLangString("IDS_NOINDEX");
            var files = new List<IndexFile>();
            foreach (string line in File.ReadAllLines(index))
            {
                // Each line is "<md5> <name>", split at the first space. The name is trimmed and a
                // leading '*' removed, so "abc123 *db.zip" gives db.zip. Lines without a space are
                // skipped.
                string[] md5File = line.Split(new char[] { ' ' }, 2);
                if (md5File.Length == 2) files.Add(new IndexFile { MD5 = md5File[0], FileName = md5File[1].Trim().TrimStart('*') });
            }

            // All archives unzip into one folder, which is copied to the card only after every
            // file has passed download, MD5 check and unzip. The first failure returns before
            // anything is copied.
            string unzipped = Path.Combine(staging, "files");
            foreach (IndexFile file in files)
            {
                string local = Path.Combine(staging, file.FileName);
                _UpdateWorker.ReportProgress(0, new UpdateProgress(string.Format(Lang.GetLangString("IDS_DOWNLOADING"), file.FileName), StatusValues.RUNNING, type));
                if (!ftp.Download(folder + "/" + file.FileName, local) || !Util.CheckFileMD5(local, file.MD5) || !Util.Unzip2(local, unzipped))
                {
                    return string.Format(Lang.GetLangString("IDS_DOWNLOADFAILED"), file.FileName);
                }
            }
            Util.copyDirectory(unzipped, _SDRoot);
            return null;
        }

        private void OnProgress(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread for both workers. A search status only sets the text; an
            // update status also sets the row icon and tooltip once it is OK or ERROR.
            _Progress.Value = e.ProgressPercentage;
            SearchStatus search = e.UserState as SearchStatus;
            UpdateProgress update = e.UserState as UpdateProgress;
            if (search != null) _StatusLine.Text = search.m_Message;
            if (update == null) return;
            _StatusLine.Text = update.Message;
            if (update.Status != StatusValues.RUNNING)
            {
                _Table.SetStatus(update.UpdateType, update.Status == StatusValues.OK ? s_Done : s_Failed);
                _Tips.SetToolTip(_Rows[update.UpdateType].Status, update.Message);
            }
        }

        private void OnActivate(object sender, EventArgs e)
        {
            var data = new PaKonfortActivationdata
            {
                Serial = UpdateSearcher.CleanInput(_Serial.Text),
                Cliente = _Cliente.Text,
                PIva = _PIva.Text,
                RichiediDidattica = _Didattica.Checked,
                PostalCode = _PostalCode.Text,
                CountryCode = _CountryCode.Text
            };
            // The callbacks show messages and switch the wait cursor from within Activate.
            new ActivatePsa().Activate(data, _SDPath.Text,
                message => Tell(message, MessageBoxIcon.Information),
                message => Tell(message, MessageBoxIcon.Error),
                wait => Cursor = wait ? Cursors.WaitCursor : Cursors.Default);
        }

        private void OnEject(object sender, EventArgs e)
        {
            int error = 0;
            // The first character of the path is taken as the drive letter, e.g. "E:\card" gives
            // 'E'. An empty path skips the eject and reports failure with error 0.
            if (_SDPath.Text != "" && USBEject.EjectDrive(_SDPath.Text[0], ref error))
            {
                Tell(Lang.GetLangString("IDS_OPERATIONOK"), MessageBoxIcon.Information);
                return;
            }
            Tell(string.Format(Lang.GetLangString("IDS_EJECTFAILED"), error), MessageBoxIcon.Error);
        }

        private void OnLanguage(object sender, EventArgs e)
        {
            // The language changes first, then row titles and control texts are reloaded from it.
            Lang.ChangeLanguage((string)_Langs.SelectedItem);
            _Table.RefreshRowsLabels();
            RefreshTexts();
        }
    }
}
