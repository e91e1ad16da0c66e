/*
 * Carries a search status for reporting: a message, a StatusValues state and a progress number.
 * The parameterless form gives an empty message, NONE and progress -1.
 */
namespace LanvaVex
{
    public class SearchStatus
    {
        public string m_Message;
        public StatusValues m_Status;
        public int m_Progress;

        public SearchStatus()
        {
            m_Message = "";
            m_Status = StatusValues.NONE;
            m_Progress = -1;
        }
        public SearchStatus(string message, StatusValues status, int progress)
        {
            m_Message = message;
            m_Status = status;
            m_Progress = progress;
        }
    }
}
