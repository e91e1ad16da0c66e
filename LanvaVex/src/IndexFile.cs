/*
 * Pairs a file name with its expected MD5 string.
 */
namespace LanvaVex
{
    public class IndexFile
    {
        public string FileName;
        public string MD5;
    }
}
