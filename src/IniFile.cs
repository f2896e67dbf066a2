/*
 * Reads and writes an INI file through the Win32 private-profile functions in kernel32, and every
 * call targets the file named by the shared static Path. Path must be set before any method runs.
 * Reads return text copied out of fixed-size buffers, and writes go straight to the file.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace mama
{
   public class IniFile
    {
    
        public static string Path;  //声明INI文件的名称，加上绝对路径
       

        //声明API函数
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string defVal, System.Text.StringBuilder retVal, int size, string filePath);
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        //读取段落(获取某段落下的所有键)
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern uint GetPrivateProfileSection(string lpAppName, IntPtr lpReturnedString, uint nSize, string lpFileName);

        #region 操作
        //写值
        public static void IniWriteValue(string section, string key, string iValue)
        {
            // Passing a null iValue removes the key from the section instead of writing a value.
            WritePrivateProfileString(section, key, iValue,Path);
        }

        //读取值
        public static string ReadString(string section, string key)
        {
            StringBuilder temp = new StringBuilder(6000);
            // A missing section or key yields the empty default. Values longer than 5999
            // characters are cut off, because the buffer holds 6000 characters including the
            // terminator.
            GetPrivateProfileString(section, key, "", temp, 6000, Path);
            return temp.ToString();
        }
        #endregion

        #region 读取全部键
        //读取某一片段下的所有的键，返回键的字符串的数组
        public static string[] ReadIniAllKeys(string section)
        {
            uint MAX_BUFFER = 32767;//默认buffer缓冲区为32767
            string[] keyArray = new string[0];   //keyValue为最终的key字符串数组
            // 32767 chars times 2 bytes gives 65534 bytes, which fits the Unicode form that
            // CharSet.Auto selects and that PtrToStringAuto reads back.
            IntPtr pReturnedString = Marshal.AllocCoTaskMem((int)MAX_BUFFER * sizeof(char));//返回的指针           
            uint charsReturned = GetPrivateProfileSection(section, pReturnedString, MAX_BUFFER, Path);//返回字符长度

            //解析
            if (!(charsReturned == MAX_BUFFER - 2) || (charsReturned == 0))
            {
                string returnedString = Marshal.PtrToStringAuto(pReturnedString, (int)charsReturned);     

                keyArray = returnedString.Split(new char[1] { '\0' }, StringSplitOptions.RemoveEmptyEntries);  //分割
            }
            Marshal.FreeCoTaskMem(pReturnedString);  //内存释放
            return keyArray;
        }
        #endregion


    }
}
