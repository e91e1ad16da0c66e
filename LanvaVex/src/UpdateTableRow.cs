/*
 * Groups one update table row's controls by update type: title, version labels and status picture.
 */
using System.Windows.Forms;
using LanvaVex.Config;

namespace LanvaVex
{
    public class UpdateTableRow
    {
        public UpdateType ID;
        public Label Title;
        public Label CurrentVersion;
        public Label UpdateVersion;
        public PictureBox Status;
    }
}
