/*
 * Holds one progress report for an update: its message text, its status value and the kind of
 * update it concerns.
 */
using System.Windows.Forms;
using LanvaVex.Config;

namespace LanvaVex
{
    public class UpdateProgress
    {
        public string Message = "";
        public StatusValues Status;
        public UpdateType UpdateType;

        public UpdateProgress(string message, StatusValues status, UpdateType updateType)
        {
            Message = message;
            Status = status;
            UpdateType = updateType;
        }
    }
}
