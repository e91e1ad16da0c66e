/*
 * Keeps the rows of the update table and changes their controls by update type. Rows are
 * registered with AddRow, which also resets them, and every other method scans the list for rows
 * whose ID matches. The Set methods and ShowRow stop at the first match, InitRow updates all
 * matches, and an unknown ID changes nothing. Only ResetStatusSafe switches to the control's UI
 * thread, so the other methods have to be called on that thread.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using LanvaVex.Config;

namespace LanvaVex
{
    public class UpdateTablehelper
    {
        private readonly List<UpdateTableRow> _Rows;

        public UpdateTablehelper()
        {
            this._Rows = new List<UpdateTableRow>();
        }

        /// <summary>
        /// Takes the title from the row's type, shows "---" for both versions and clears both
        /// status images before storing the row.
        /// </summary>
        public void AddRow(UpdateTableRow aRow)
        {
            aRow.Title.Text = GetTitle(aRow.ID);
            aRow.CurrentVersion.Text = "---";
            aRow.UpdateVersion.Text = "---";
            aRow.Status.Image = null;
            aRow.Status.BackgroundImage = null;

            _Rows.Add(aRow);
        }

        /// <summary>
        /// Re-evaluates GetTitle for every row, so titles pick up the current Lang strings.
        /// </summary>
        public void RefreshRowsLabels()
        {
            foreach (UpdateTableRow aRow in _Rows)
            {
                aRow.Title.Text = GetTitle(aRow.ID);
            }
        }

        public void ShowRow(UpdateType ID, bool show)
        {
            foreach (UpdateTableRow aRow in _Rows)
            {
                if (aRow.ID == ID)
                {
                    aRow.Title.Visible = show;
                    aRow.CurrentVersion.Visible = show;
                    aRow.UpdateVersion.Visible = show;
                    aRow.Status.Visible = show;
                    return;
                }
            }
        }

        /// <summary>
        /// Unlike the other setters this does not stop at the first match, so every row sharing the
        /// ID is set.
        /// </summary>
        public void InitRow(UpdateType ID, string title, string currentVersion, string updateVersion, Image aImage, Image aBkimage)
        {
            foreach (UpdateTableRow aRow in _Rows)
            {
                if (aRow.ID == ID)
                {
                    aRow.Title.Text = title;
                    aRow.CurrentVersion.Text = currentVersion;
                    aRow.UpdateVersion.Text = updateVersion;
                    aRow.Status.Image = aImage;
                    aRow.Status.BackgroundImage = aBkimage;
                }
            }
        }

        public void SetTitle(UpdateType ID, string title)
        {
            foreach (UpdateTableRow aRow in _Rows)
            {
                if (aRow.ID == ID)
                {
                    aRow.Title.Text = title;
                    return;
                }
            }
        }

        public void SetCurrentVersion(UpdateType ID, string currentVersion)
        {
            foreach (UpdateTableRow aRow in _Rows)
            {
                if (aRow.ID == ID)
                {
                    aRow.CurrentVersion.Text = currentVersion;
                    return;
                }
            }
        }

        public void SetUpdateVersion(UpdateType ID, string updateVersion)
        {
            foreach (UpdateTableRow aRow in _Rows)
            {
                if (aRow.ID == ID)
                {
                    aRow.UpdateVersion.Text = updateVersion;
                    return;
                }
            }
        }

        public void SetStatus(UpdateType ID, Image image)
        {
            foreach (UpdateTableRow aRow in _Rows)
            {
                if (aRow.ID == ID)
                {
                    aRow.Status.Image = image;

                    return;
                }
            }
        }

        /// <summary>
        /// Control.Invoke runs the clearing on the thread that owns the picture box and blocks
        /// until it finishes, so a worker thread can call this method.
        /// </summary>
        public void ResetStatusSafe(UpdateType ID)
        {
            foreach (UpdateTableRow aRow in _Rows)
            {
                if (aRow.ID == ID)
                {
                    aRow.Status.Invoke((MethodInvoker)delegate
                    {
                        aRow.Status.BackgroundImage = null;
                        aRow.Status.Image = null;
                    });

                    return;
                }
            }
        }

        /// <summary>
        /// FW and FWEFLUID share one title string. A type without a case gets an empty title.
        /// </summary>
        private string GetTitle(UpdateType ID)
        {
            switch (ID)
            {
                case UpdateType.DBACE: return Lang.GetLangString("IDS_TABLE_DB");
                case UpdateType.DBAUTODIA: return Lang.GetLangString("IDS_TABLE_ADIA");
                case UpdateType.FW: return Lang.GetLangString("IDS_TABLE_FW");
                case UpdateType.FWACIRGA: return Lang.GetLangString("IDS_TABLE_FWACIRGA");
                case UpdateType.FWEFLUID: return Lang.GetLangString("IDS_TABLE_FW");
                case UpdateType.LANGEFLUID:return Lang.GetLangString("IDS_UPDATELANGS");
            }

            return "";
        }
    }
}
