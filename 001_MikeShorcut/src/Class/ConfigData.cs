/*
 * One parsed configuration row: process key, memo, keyword, 一致率, command, tag and grid position.
 */
namespace MikeShorcut.Class
{
    internal class ConfigData
    {
        public string ProcessKey = "";
        public string Memo = "";
        public string KeyWord = "";
        public double 一致率;
        public string Cmd = "";
        public string Tag = "";
        public int PosNo = 0;
    }
}
