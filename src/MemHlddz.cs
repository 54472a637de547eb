/*
 * Process access plus small helpers. MemApi wraps kernel32 and user32 imports; each read or write
 * opens a handle to the target, moves at most 255 bytes, and closes the handle again. Reads
 * swallow exceptions and return 0, or "[ERROR]" for strings. MemHlddz sits on top of MemApi:
 * CheckProcess stores the pid, and every other reader uses it with HlddzAddr addresses indexed by
 * VerIdx, card slots lying 12 bytes apart. StrHelper's isP accepts exactly the 54 codes that
 * getPAll produces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace QQGameRecord
{
    public class StrHelper
    {
        /// <summary>
        /// One shared generator seeded from the upper 32 bits of the current tick count.
        /// </summary>
        private static Random random = new Random((int)(DateTime.Now.Ticks >> 32));
        public static string ReplacePost(string postdata, string key, string value)
        {
            // Every key= followed by word characters or % is replaced, and key is used as regex
            // text; for example, key "a" and value "X" turn "a=1%20&b=2" into "a=X&b=2".
            postdata = System.Text.RegularExpressions.Regex.Replace(postdata, key + "=(\\w|%)+", key + "=" + value);
            return postdata; 
        }
        public static int RandomNum(int max, int min = 0)
        {
            // max is exclusive, so RandomNum(9999) yields 0..9998.
            return random.Next(min, max);
        }
        public static string RandomNumStr(int max, int min = 0)
        {
            return RandomNum(max, min).ToString();
        }
        public static string RandomQQNum()
        {
            // Each of the four parts is 0..9998 with no zero padding, so the length varies; for
            // example, parts 712, 8, 0 and 45 give "0.7128045".
            return "0." + RandomNumStr(9999, 0) + RandomNumStr(9999, 0) + RandomNumStr(9999, 0) + RandomNumStr(9999, 0);
        }
        /// <summary>
        /// Accepts 14, 15 and four runs of 13 values starting at 17, 33, 49 and 65, that is low hex
        /// digit 1..D under high digit 1..4. For example, 0x3D (61) passes and 0x30 (48) does not.
        /// </summary>
        public static bool isP(int p)
        {
            if (p == 15 || p == 14) return true;
            else if (p >= 17 && p <= 29) return true;
            else if (p >= 33 && p <= 45) return true;
            else if (p >= 49 && p <= 61) return true;
            else if (p >= 65 && p <= 77) return true;
            return false;
        }

        /// <summary>
        /// Adds num to each comma-separated integer, and any part that fails to parse becomes 0;
        /// for example, "1,x,3" with num 1 gives "2,0,4".
        /// </summary>
        public static string StrAddNum(string strs, int num = 1)
        {
            string[] arr = strs.Split(new char[] { ',' });
            int[] arrInt = new int[arr.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                try
                {
                    arrInt[i] = Convert.ToInt32(arr[i]) + num;
                }
                catch
                {
                    arrInt[i] = 0;
                }
            }
            // Split always returns at least one element, so arrInt[0] exists even for an empty
            // string.
            strs = arrInt[0].ToString();
            for (int i = 1; i < arr.Length; i++)
            {
                strs += "," + arrInt[i].ToString();
            }
            return strs;
        }
        /// <summary>
        /// Adds num to the value stored under key, or inserts it if the key is new, modifying and
        /// returning the same table. A num that is zero or does not parse leaves the table
        /// unchanged. Existing values must be boxed ints for the cast.
        /// </summary>
        public static Hashtable ModifyTable(Hashtable hashtable,String key,String num)
        {
            int iNum = 0;
            try
            {
                iNum = Convert.ToInt32(num);
            }
            catch {; }
            if (iNum == 0)
                return hashtable;
            if (hashtable.ContainsKey(key))
            {
                int iOld;
                // The loop breaks right after changing the table, so enumeration does not continue
                // over the modified table.
                foreach (System.Collections.DictionaryEntry ks in hashtable)
                {
                    if (ks.Key.ToString() == key)
                    {
                        iOld = (int)ks.Value;
                        hashtable.Remove(key);
                        hashtable.Add(key, iOld + iNum);
                        break;
                    }
                }
            }
            else
            {
                hashtable.Add(key, iNum);
            }
            return hashtable;
        }
    }
    public abstract class MemApi
    {
        //参数说明
        //hProcess：程序的进程句柄
        //lpBaseAddress：开始读取的内存地址
        //lpBuffer：存储欲读取的信息的变量
        //nSize：欲读取信息的大小
        //lpNumberOfBytesRead：欲读取的字节数
        //返回值：成功执行函数，返回非0值；失败，则返回0值
        //说明：应用程序必须拥有对指定进程的读权限
        [DllImport("kernel32.dll", EntryPoint = "ReadProcessMemory")]
        public static extern bool ReadProcessMemory(IntPtr hProcess , IntPtr lpBaseAddress , IntPtr lpBuffer , int nSize , IntPtr lpNumberOfBytesRead);

        /// <summary>
        /// Byte-array overload used by all the readers; they ignore its return value.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "ReadProcessMemory")]
        public static extern int ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, int nSize, IntPtr lpNumberOfBytesRead);

        [DllImport("kernel32.dll", EntryPoint = "WriteProcessMemory")]
        //参数说明
        //hProcess：程序的进程句柄
        //lpBaseAddress：开始写入的内存地址
        //lpBuffer：存储欲写入的信息的变量
        //nSize：欲写入信息的大小
        //lpNumberOfBytesWritten：实际写入的字节数
        //返回值：成功执行函数，返回非0值；失败，则返回0值
        //说明：应用程序必须拥有对指定进程的写权限

        public static extern bool WriteProcessMemory(
        IntPtr hProcess,
        IntPtr lpBaseAddress,
        int[] lpBuffer,
        int nSize,
        IntPtr lpNumberOfBytesWritten
        );

        [DllImport("kernel32.dll", EntryPoint = "OpenProcess")]
        public static extern IntPtr OpenProcess(int dwDesiredAccess, //操作方式
        bool bInheritHandle,//是否继承
        int dwProcessId//进程标识
        );
    
        /// <summary>
        /// Private, so only these helpers close the handles they open.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
        private static extern void CloseHandle(IntPtr hObject); //关闭上一个By find window和process获得的句柄
    
        [DllImport("User32.dll", EntryPoint = "GetWindowThreadProcessId", CharSet = CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);
        /// <summary>
        ///  通过窗体标题的一部分，获取进程ID
        /// </summary>
        /// <param name="windowTitle">窗体标题的匹配部分</param>
        /// <returns></returns>
        public static int GetPidByTitle(String windowTitle)
        {
            // Returns the first process whose main window title contains the text, or 0 if none
            // does; an empty text matches the first process scanned.
            int pid = 0;
            Process[] pArray = Process.GetProcesses();
            foreach(Process p in pArray){
                if (p.MainWindowTitle.IndexOf(windowTitle) != -1)
                {
                    pid = p.Id;
                    break;
                }
            }
            return pid;
        }
        /// <summary>
        /// Returns the first process with that name, or 0 if there is none.
        /// </summary>
        public static int GetPidByProcessName(string processName)
        {
            Process[] pArray = Process.GetProcessesByName(processName);
            foreach (Process p in pArray){
                return p.Id;
            }
            return 0;
        }
        public static int GetPidByProcessName(string processName,out string fileVersion)
        {
            fileVersion = "";
            Process[] pArray = Process.GetProcessesByName(processName);
            foreach (Process p in pArray)
            {
                try
                {
                    // Reading the main module can throw for some processes; the exception is
                    // swallowed, the version stays empty and the pid is still returned.
                    fileVersion = p.MainModule.FileVersionInfo.FileVersion;
                }
                catch { }
                return p.Id;
            }
            return 0;
        }
        public static int GetPidByHandle(IntPtr handle)
        {
            int pid;
            MemApi.GetWindowThreadProcessId(handle, out pid);
            return pid;
        }

        /// <summary>
        /// 通过窗体标题的一部分，获取窗体句柄
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public static IntPtr FindWindow(string title)
        {
        	// Same title scan as GetPidByTitle, but returns the window handle, or IntPtr.Zero if
        	// nothing matches.
        	Process[] pArray = Process.GetProcesses();
            foreach(Process p in pArray){
                if (p.MainWindowTitle.IndexOf(title) != -1)
                {
                    return p.MainWindowHandle;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Looks up the pid by name, then reads 4 bytes at the address and converts them with
        /// BitConverter; any exception gives 0.
        /// </summary>
        public static int ReadMemoryValue(int baseAddress, String processName)
        {
            try
            {
                byte[] buffer = new byte[4];
                IntPtr hProcess = MemApi.OpenProcess(0x1F0FFF, false, MemApi.GetPidByProcessName(processName));
                MemApi.ReadProcessMemory(hProcess, (IntPtr)baseAddress, buffer, 4, IntPtr.Zero);
                MemApi.CloseHandle(hProcess);
                return BitConverter.ToInt32(buffer, 0);
            }
            catch { return 0; }
        }

        /// <summary>
        /// 读取指定地址的值
        /// </summary>
        /// <param name="baseAddress"></param>
        /// <param name="processID"></param>
        /// <returns></returns>
        public static int ReadMemoryValue(int baseAddress, int processID)
        {
            // Same as the name-based read, but takes the pid directly.
            try
            {
                byte[] buffer = new byte[4];
                IntPtr hProcess = MemApi.OpenProcess(0x1F0FFF, false, processID);
                MemApi.ReadProcessMemory(hProcess, (IntPtr)baseAddress, buffer, 4, IntPtr.Zero);
                MemApi.CloseHandle(hProcess);
                return BitConverter.ToInt32(buffer, 0);
            }
            catch { return 0; }
        }

        /// <summary>
        /// 读取指定基址和偏移的值
        /// </summary>
        /// <param name="baseAddr"></param>
        /// <param name="offset"></param>
        /// <param name="processID"></param>
        /// <returns></returns>
        public static int ReadMemoryValue(int baseAddr, int offset, int processID)
        {
            // Two reads through one handle: the 4 bytes at baseAddr are taken as an address,
            // offset is added, and the value there is read. For example, if baseAddr holds 0x1000
            // and offset is 8, the value at 0x1008 is returned.
            try
            {
                byte[] buffer1 = new byte[4];
                byte[] buffer = new byte[4];
                IntPtr hw0 = MemApi.OpenProcess(0x1F0FFF, false, processID);
                MemApi.ReadProcessMemory(hw0, (IntPtr)baseAddr, buffer1, 4, IntPtr.Zero);
                MemApi.ReadProcessMemory(hw0, (IntPtr)(BitConverter.ToInt32(buffer1, 0) + offset), buffer, 4, IntPtr.Zero);
                MemApi.CloseHandle(hw0);
                return BitConverter.ToInt32(buffer, 0);
            }
            catch { return 0; }
        }
        /// <summary>
        /// Unlike the three-argument ReadMemoryValue, offset is added to baseAddr directly with no
        /// dereference, and only one byte is read.
        /// </summary>
        public static int ReadMemoryByte(int baseAddr, int offset, int processID)
        {
            try
            {
                byte[] buffer = new byte[1];
                IntPtr hw0 = MemApi.OpenProcess(0x1F0FFF, false, processID);
                MemApi.ReadProcessMemory(hw0, (IntPtr)(baseAddr + offset), buffer, 1, IntPtr.Zero);
                MemApi.CloseHandle(hw0);
                return buffer[0];
            }
            catch { return 0; }
        }
        /// <summary>
        /// The 255 bytes are decoded as UTF-16 and cut at the first NUL character.
        /// </summary>
        public static string ReadMemoryString(int baseAddr, int offset, int processID)
        {
            try
            {
                byte[] buffer = new byte[255];
                IntPtr hw0 = MemApi.OpenProcess(0x1F0FFF, false, processID);
                MemApi.ReadProcessMemory(hw0, (IntPtr)(baseAddr + offset), buffer, buffer.Length, IntPtr.Zero);
                MemApi.CloseHandle(hw0);
                string ss = Encoding.Unicode.GetString(buffer);
                return ss.Split('\0')[0];
            }
            catch { return "[ERROR]"; }
        }

        /// <summary>
        /// Unlike the reads, the writes have no try block, so exceptions reach the caller.
        /// </summary>
        public static void WriteMemoryValue(int baseAddress, String processName, int value)
        {
            IntPtr hProcess = MemApi.OpenProcess(0x1F0FFF, false, MemApi.GetPidByProcessName(processName));
            MemApi.WriteProcessMemory(hProcess, (IntPtr)baseAddress, new int[] { value }, 4, IntPtr.Zero);
            MemApi.CloseHandle(hProcess);
        }

        /// <summary>
        /// 写内存值
        /// </summary>
        /// <param name="baseAddress"></param>
        /// <param name="processHandle"></param>
        /// <param name="value"></param>
        public static void WriteMemoryValue(int baseAddress, IntPtr processHandle, int value)
        {
            // The handle is a window handle, converted to its owning pid before the process is
            // opened.
            IntPtr hProcess = MemApi.OpenProcess(0x1F0FFF, false, MemApi.GetPidByHandle(processHandle));
            MemApi.WriteProcessMemory(hProcess, (IntPtr)baseAddress, new int[] { value }, 4, IntPtr.Zero);
            MemApi.CloseHandle(hProcess);
        }
    }
    /// <summary>
    /// Game-specific reader; every method uses the pid stored by the last CheckProcess call.
    /// </summary>
    public class MemHlddz
    {
        /// <summary>
        /// 0 until CheckProcess finds the process, and reset to 0 whenever a check fails.
        /// </summary>
        private int pid = 0;
        /// <summary>按进程名找游戏进程，找到返回 true</summary>
        public bool CheckProcess(string processName)
        {
            pid = MemApi.GetPidByProcessName(processName);
            return pid != 0;
        }
        public int GetMySeat()
        {
            // Returns the local player's absolute seat index as read from the game.
            return MemApi.ReadMemoryValue(HlddzAddr.Seat[HlddzAddr.VerIdx], pid);
        }
        public int GetMyPNum() { return GetPNum(HlddzVar.intSeatMine); }
        public int GetLeftPNum() { return GetPNum(HlddzVar.intSeatLeft); }
        public int GetRightPNum() { return GetPNum(HlddzVar.intSeatRight); }
        /// <summary>
        /// seat is an absolute 0..2 index; the public wrappers pass the relative seat fields set by
        /// UpdateStatus.
        /// </summary>
        private int GetPNum(int seat)
        {
            return MemApi.ReadMemoryValue(HlddzAddr.PNum[HlddzAddr.VerIdx, seat], pid);
        }
        /// <summary>三个座位的准备状态</summary>
        public int[] GetReady()
        {
            // Reads one value per absolute seat 0..2.
            int[] ready = new int[3];
            for (int i = 0; i < 3; i++)
                ready[i] = MemApi.ReadMemoryValue(HlddzAddr.Ready[HlddzAddr.VerIdx, i], pid);
            return ready;
        }
        /// <summary>自己手上的 intPNowMineNum 张牌</summary>
        public List<String> GetMyPAll()
        {
            // The loop count comes from HlddzVar.intPNowMineNum, so callers must set it first.
            // Slots that fail isP are skipped, so the list can be shorter than the count.
            List<String> listP = new List<String>();
            for (int i = 0; i < HlddzVar.intPNowMineNum; i++)
            {
                int p = GetPValue(HlddzAddr.MyP[HlddzAddr.VerIdx] + i * 12);
                if (StrHelper.isP(p))
                    listP.Add(p.ToString("X2"));
            }
            return listP;
        }
        /// <summary>三张底牌</summary>
        public string[] GetPdi()
        {
            // Reads three slots without the isP filter, so every slot yields a code.
            string[] arr = new string[3];
            for (int i = 0; i < 3; i++)
                arr[i] = GetPValue(HlddzAddr.Pdi[HlddzAddr.VerIdx] + i * 12).ToString("X2");
            return arr;
        }
        public int GetPValue(int address)
        {
            // Reads one 4-byte value at an absolute address, with no base or offset resolution.
            return MemApi.ReadMemoryValue(address, pid);
        }
    }
}
