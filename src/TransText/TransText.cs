//
// TransText component
//
using System;
using System.Text;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Runtime.InteropServices;

namespace CameraRegistrationGui.TransText
{
    /// <summary>
    /// Wraps a native text database connection. Init must run first to allocate the shared buffer
    /// and read the INI settings. InitStrings then opens the connection and loads strings, the Get
    /// and format methods read through the shared buffer, and Cleanup closes the connection and
    /// frees the buffer.
    /// </summary>
    public class TransText
    {
        //
        // external functions imported from dlls
        //

        [DllImport("shfolder.dll")]
        internal static extern int SHGetFolderPath(IntPtr hwndOwner,
            int nFolder, IntPtr hToken, int dwFlags, StringBuilder lpszPath);

        /// <summary>
        /// These calls read and write the SETTINGS section of UCPINFO.INI; the Int variant returns
        /// the given default when the key is absent.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool WritePrivateProfileString(string sSectionName, string sKeyName, string sValue, string sFileName);
        [DllImport("kernel32.dll")]
        public static extern int GetPrivateProfileString(string sSectionName, string sKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string sFileName);
        [DllImport("kernel32.dll")]
        public static extern int GetPrivateProfileInt(string sSectionName, string sKeyName, int nDefault, string sFileName);
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int SetLocaleInfo(int locale, int LCType, string lpLCData);
        /// <summary>
        /// Bound to RtlZeroMemory; used to clear the shared text buffer before each native read.
        /// </summary>
        [DllImport("ntdll.dll", EntryPoint = "RtlZeroMemory")]
        public static extern void ZeroMemory(IntPtr destination, int length);

        //
        // PelvebexText functions
        //
        [DllImport("PelvebexText.dll")]
            internal static extern uint TextInit(IntPtr szOdsPath);
        [DllImport("PelvebexText.dll")]
            internal static extern int TextClose(uint nConnID);
        [DllImport("PelvebexText.dll")]
            internal static extern int SetOffsets(uint nConnID, int nCatOffset, int nMatOffset);
        [DllImport("PelvebexText.dll")]
            internal static extern int CheckManifest(uint nConnID, IntPtr szPassword);

        /// <summary>
        /// pRangeArray is laid out as start/end pairs; InitStrings fills only the first pair and
        /// passes 0,-1 for the other three.
        /// </summary>
        [DllImport("PelvebexText.dll")]
            internal static extern int InitTextData(uint nConnID, int nLanguage, int nDefLang, int[] pRangeArray, IntPtr pTableList);
        [DllImport("PelvebexText.dll")]
            internal static extern bool ReloadStrings(uint nConnID, int nLanguage);


        /// <summary>
        /// String arguments and result buffers for these calls are raw pointers to null-terminated
        /// UTF-16 text, which callers allocate and free with Marshal.AllocHGlobal and FreeHGlobal.
        /// </summary>
        [DllImport("PelvebexText.dll")]
            internal static extern int GetLangOption(uint nConnID, IntPtr szTable, IntPtr szParam);
        /// <summary>
        /// Callers treat the return as the number of characters written into textbuf, and 0 as text
        /// not found.
        /// </summary>
        [DllImport("PelvebexText.dll")]
            internal static extern int GetTextString(uint nConnID, int nID, IntPtr textbuf, int textMax);
        [DllImport("PelvebexText.dll")]
            internal static extern int GetSystemString(uint nConnID, int nLang, uint nID, IntPtr textbuf, int textMax);
        [DllImport("PelvebexText.dll")]
            internal static extern bool SetTextLang(uint nConnID, int nLanguage);
        [DllImport("PelvebexText.dll")]
            internal static extern int TextLang(uint nConnID);

        [DllImport("PelvebexText.dll")]
            internal static extern void SetWrapCount(uint nConnID, int nChars);


        /// <summary>
        /// Unlike the other text calls it takes no connection ID; Get passes it an English fallback
        /// in a buffer four characters larger than the text.
        /// </summary>
        [DllImport("PelvebexText.dll")]
            internal static extern int ModTextString(int nTextID, IntPtr szText, int nChars);



        //
        // methods
        //

        public void Init(String strDataPath, String strExecPath)
        {
            // allocate unmanaged memory blocks for text operations
            m_ipText = Marshal.AllocHGlobal(m_nBufLen);
            // Starts the shared buffer zeroed; the block holds 1000 UTF-16 characters plus a
            // 2-byte terminator.
            ZeroMemory(m_ipText, m_nBufLen);

            m_strExecPath = strExecPath;

            // Fallback names used by LangCount and InitLangList when the database is disabled or
            // reports no count. The position in this list is the language number, so its 14
            // entries define languages 0 to 13 in that case.
            szDefLanguage = new String[] { "English",
                                           "Spanish",
                                           "French",
                                           "Dutch",
                                           "German",
                                           "Italian",
                                           "Japanese",
                                           "Polish",
                                           "Portuguese",
                                           "Danish",
                                           "Croatian",
                                           "Chinese",
                                           "Korean",
                                           "Russian" };

            // The INI is expected directly in strDataPath, and the sibling-folder logic works from
            // the last folder name of that path.
            m_strIniPath = strDataPath + @"\UCPINFO.INI";
            // A missing EnabLangDB key defaults to 1, so the database is on unless the INI sets it
            // to 0.
            int nVal = GetPrivateProfileInt("SETTINGS", "EnabLangDB", 1, m_strIniPath);
            m_bEnabLangDB = (nVal != 0);

            //
            // pull in the language setting from the other MVX Queue directory
            //
            int nLang = GetPrivateProfileInt("SETTINGS", "Lang", 0, m_strIniPath);
            // nOther starts equal to nLang so that, when there is no sibling INI, the comparison
            // below never fires.
            int nOther = nLang;
            String strOther = OtherQueueDirectory(m_strIniPath);
            if (strOther.Length > 0)
            {
                nOther = GetPrivateProfileInt("SETTINGS", "Lang", 0, strOther);
            }
            // When the two INI files disagree, the language from the more recently written file
            // wins; e.g. local Lang=2 and sibling Lang=4, with the sibling written later, gives
            // nLang 4.
            if (nLang != nOther)
            {
                DateTime fTime = File.GetLastWriteTime(m_strIniPath);
                DateTime oTime = File.GetLastWriteTime(strOther);
                if (oTime > fTime)
                {
                    nLang = nOther;
                }
            }

            // fixup the default language if bogus
            if (ValidLanguage(nLang))
            {
                // Unless LangCount has already cached a count, ValidLanguage accepts any value, so
                // the INI value is normally taken as is; otherwise m_nLang keeps its previous
                // value.
                m_nLang = nLang;
            }
        }

        public void Cleanup()
        {
            // The zero check makes a repeated Cleanup skip the native close, because the ID is
            // reset below.
            if (m_nConnID != 0)
            {
                TextClose(m_nConnID);
            }
            m_nConnID = 0;
            // free unmanaged memory blocks allocated for text operations
            Marshal.FreeHGlobal(m_ipText);
        }

        // set the numerical format based on current language
        public void SetLangLocale()
        {
            // 102 bytes hold MAX_NAME_LEN (50) UTF-16 characters plus a 2-byte terminator.
            IntPtr ipName = Marshal.AllocHGlobal(102);
            int nLen = GetSystemString(m_nConnID, m_nLang, SYSTEXT.LOCID, ipName, MAX_NAME_LEN);
            if (nLen > 0)
            {
                // The extra element stays '\0', so the array always ends in a null even when the
                // copied text has none.
                char[] szName = new char[nLen+1];
                Marshal.Copy(ipName, szName, 0, nLen);
                String strName = new String(szName);
                int nEnd = strName.Length;
                // Cuts the name at the first null or newline, so a locale name followed by a line
                // break or padding becomes a bare culture name such as "de-DE" for CultureInfo.
                for (int i = 0; i < nEnd; i++)
                {
                    if (strName[i] == 0 || strName[i] == '\n')
                    {
                        strName = strName.Substring(0, i);
                        break;
                    }
                }
                try
                {
                    // Setting both thread cultures changes number, date and resource formatting
                    // for the calling thread. A name that CultureInfo rejects lands in the catch,
                    // and the previous culture stays.
                    cInfo = new CultureInfo(strName, false);
                    Thread.CurrentThread.CurrentCulture = cInfo;
                    Thread.CurrentThread.CurrentUICulture = cInfo;
                    nfInfo = cInfo.NumberFormat;
                }
                catch (Exception e)
                {
                    String strE = "SetLangLocale failed: ";
                    strE += e.Message;
                    CameraMessageBox dlgMessage = new CameraMessageBox();
                    dlgMessage.MessageBoxError("Error", strE, 0);
                    dlgMessage.ShowDialog();
                    dlgMessage.Dispose();
                }
            }
            Marshal.FreeHGlobal(ipName);
        }

        public void SetMinWrapChars(int nChars)
        {
            // The cached value starts at 0, so a first call with 0 does not reach the native
            // library.
            if (nChars != m_nMinWrapChars)
            {
                SetWrapCount(m_nConnID, nChars);
                m_nMinWrapChars = nChars;
            }
        }

        public string GetSysString(uint nID, int nLang)
        {
            String strSys = "";
            // A negative nLang means the current language; InitLangList passes explicit indexes
            // instead.
            if (nLang < 0)
            {
                nLang = m_nLang;
            }
            IntPtr ipSys = Marshal.AllocHGlobal(102);
            int nLen = GetSystemString(m_nConnID, nLang, nID, ipSys, MAX_NAME_LEN);
            // Unlike SetLangLocale, this copy is not cut at a newline, so the returned characters
            // are used exactly.
            if (nLen > 0)
            {
                char[] szSys = new char[nLen];
                Marshal.Copy(ipSys, szSys, 0, nLen);
                strSys = new String(szSys);
            }
            Marshal.FreeHGlobal(ipSys);
            return strSys;
        }

        // return table option as an integer
        private int GetLangOpt(string strTable, string strParam)
        {
            // Each string is copied as UTF-16 with an explicit 2-byte null, hence 2*length+2
            // bytes; "Lang_params", with 11 characters, takes 24 bytes.
            short[] wzNull = new short[1] { 0 };
            int nEnd = strTable.Length;
            IntPtr ipTable = Marshal.AllocHGlobal(2 * nEnd + 2);
            Marshal.Copy(strTable.ToCharArray(), 0, ipTable, nEnd);
            Marshal.Copy(wzNull, 0, ipTable + (2 * nEnd), 1);
            nEnd = strParam.Length;
            IntPtr ipParam = Marshal.AllocHGlobal(2 * nEnd + 2);
            Marshal.Copy(strParam.ToCharArray(), 0, ipParam, nEnd);
            Marshal.Copy(wzNull, 0, ipParam + (2 * nEnd), 1);
            // The option value is the native integer return; GetVersionString and GetDateString
            // unpack packed decimal fields from it.
            int nVal = GetLangOption(m_nConnID, ipTable, ipParam);
            Marshal.FreeHGlobal(ipParam);
            Marshal.FreeHGlobal(ipTable);
            return nVal;
        }

        public int LangCount()
        {
            // A count of 0 means not computed yet, so the lookup repeats until a non-zero count is
            // stored.
            if (m_nLangCnt == 0)
            {
                try
                {
                    if (m_bEnabLangDB)
                    {
                        m_nLangCnt = GetLangOpt(strLangParams, "Language Count");
                    }
                    // Falls back to the 14 default names when the database is disabled or reports
                    // 0. An exception skips this and leaves 0, so the next call tries again.
                    if (m_nLangCnt == 0)
                    {
                        m_nLangCnt = szDefLanguage.Length;
                    }
                }
                catch
                {
                }
            }
            return m_nLangCnt;
        }

        // allocate string array of language names
        public void InitLangList()
        {
            // Built once; later calls keep the first list even if the language count changes.
            if (m_strLangName == null)
            {
                int nLang = LangCount();
                // When the current language is at or beyond the count, the language the native
                // library is using replaces it.
                if (m_nLang >= nLang)
                {
                    m_nLang = TextLang(m_nConnID);
                }
                m_strLangName = new String[nLang];
                if (m_strLangName.Length > 0)
                {
                    if (m_bEnabLangDB)
                    {
                        for (int i = 0; i < nLang; i++)
                        {
                            // Fetches the name of language i, passing i as the language argument
                            // of GetSysString.
                            m_strLangName[i] = GetSysString(SYSTEXT.LANGNAME, i);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < nLang; i++)
                        {
                            // Stays within the 14 default names because, with the database
                            // disabled, LangCount sets the count to the length of that list.
                            m_strLangName[i] = szDefLanguage[i];
                        }
                    }
                }
            }
        }
        
        // get text string from database
        // use new IntPtr to pass buffer to DLL function
        private int Get(int nTextID, IntPtr ipText, int nMax)
         {
            // Returns 0 when the native call throws, which callers treat the same as text not
            // found.
            int nLen = 0;

            try
            {
                // initialize buffer to nulls
                ZeroMemory(m_ipText, nMax*2);

                nLen = GetTextString(m_nConnID, nTextID, ipText, nMax);
            }
            catch
            {
            }

            return nLen;
        }

        public String Get(int nTextID)
        {
            // Unfound text falls back to m_strNotFound, which is "????" until InitStrings or
            // SetLang loads the database's error string.
            return Get(nTextID, m_strNotFound);
        }

        public String Get(int nTextID, String defVal)
        {
            int nLen = 0;
            String strText = "";

            // The database is skipped when it is disabled or the current language is not valid,
            // leaving nLen 0 for the local fallback.
            if (m_bEnabLangDB && ValidLanguage(m_nLang))
            {
                // use PelvebexText.dll
                nLen = Get(nTextID, m_ipText, m_nMaxStrLen);

                if (nLen > 0)
                {
                    // nLen is a character count, so exactly that many UTF-16 characters are copied
                    // from the shared buffer.
                    char[] chText = new char[nLen];
                    Marshal.Copy(m_ipText, chText, 0, nLen);
                    strText = new String(chText);
                }
            }
            if (nLen == 0)
            {
                // try local resource and report to developer
                int nStr = nTextID & (int)MASK.TEXT_ID;
                // The masked ID indexes strResource relative to ID.TT_CAMERAHEADER. With 25
                // entries, masked IDs from TT_CAMERAHEADER to TT_CAMERAHEADER+24 have an English
                // fallback; e.g. TT_CAMERAHEADER+4 gives "Run Mode".
                if (nStr >= (int)ID.TT_CAMERAHEADER && nStr < (int)ID.TT_CAMERAHEADER + strResource.Length)
                {

                    strText = strResource[nStr - (int)ID.TT_CAMERAHEADER];
                    nLen = strText.Length;

                    // report English default to developer
                    if (nLen > 0 && nStr != nTextID)
                    {
                        // Only IDs carrying bits outside MASK.TEXT_ID reach here. The English text
                        // goes to ModTextString in a buffer of nLen+4 characters plus a
                        // terminator, and its returned count replaces nLen, so a 0 result leads to
                        // defVal below.
                        short[] wzNull = new short[1] { 0 };
                        int nMax = nLen+4;
                        IntPtr ipText = Marshal.AllocHGlobal(2 * nMax + 2);
                        Marshal.Copy(strText.ToCharArray(), 0, ipText, nLen);
                        Marshal.Copy(wzNull, 0, ipText + (2 * nLen), 1);
                        nLen = ModTextString(nTextID, ipText, nMax);
                        // Copies back from the same buffer, so the result is whatever
                        // ModTextString left there.
                        char[] chText = new char[nLen];
                        Marshal.Copy(ipText, chText, 0, nLen);
                        strText = new String(chText);
                        Marshal.FreeHGlobal(ipText);
                    }
                }
            }
            // Reached when neither the database nor the fallback produced text, or when the ID has
            // no fallback entry.
            if (nLen == 0)
            {
                strText = defVal;
            }

            return strText;
        }

        public String GetFmtNum(int nTextID, int nVal)
        {
            String strNum = "";
            // Reads the database directly and skips the enable and language checks of Get(int,
            // String); unfound text yields "" rather than a default.
            int nLen = Get(nTextID, m_ipText, m_nMaxStrLen);
            if (nLen > 0)
            {
                char[] chText = new char[nLen];
                Marshal.Copy(m_ipText, chText, 0, nLen);
                // The 12 spare characters cover the longest int text, "-2147483648", which is 11
                // characters.
                StringBuilder strBld = new StringBuilder(nLen + 12);
                for (int i = 0; i < nLen; i++)
                {
                    // Each "%d" is replaced by nVal in decimal and the 'd' is skipped; e.g. "Found
                    // %d marks" with 3 gives "Found 3 marks", and a '%' as the last character is
                    // copied unchanged.
                    if (chText[i] == '%' && i + 1 < nLen && chText[i + 1] == 'd')
                    {
                        i++;
                        strBld.AppendFormat("{0:d}", nVal);
                    }
                    else
                    {
                        strBld.Append(chText[i]);
                    }
                }
                strNum = strBld.ToString();
            }
            return strNum;
        }

        public String GetFmtStr(int nTextID, String strArg)
        {
            String strFmted = "";
            int nLen = Get(nTextID, m_ipText, m_nMaxStrLen);
            if (nLen > 0)
            {
                char[] chText = new char[nLen];
                Marshal.Copy(m_ipText, chText, 0, nLen);
                // The capacity is only an estimate; StringBuilder grows when strArg is longer than
                // 12 characters.
                StringBuilder strBld = new StringBuilder(nLen + 12);
                for (int i = 0; i < nLen; i++)
                {
                    // Each "%s" becomes strArg; other placeholders such as "%d" pass through as
                    // literal text.
                    if (chText[i] == '%' && i + 1 < nLen && chText[i + 1] == 's')
                    {
                        i++;
                        strBld.Append(strArg);
                    }
                    else
                    {
                        strBld.Append(chText[i]);
                    }
                }
                strFmted = strBld.ToString();
            }
            return strFmted;
        }

        private void EnableLangDB(bool bEnable)
        {
            m_bEnabLangDB = bEnable;
            if (m_bEnabLangDB)
            {
                int nLang = m_nLang;
                m_nLang = -1;
                SetLang(nLang);
            }
            else
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en", false);
            }
        }

        public int GetLang()
        {
            // Asks the native library rather than returning the cached m_nLang, so the two can
            // differ, e.g. after SetLang with the database disabled.
            return TextLang(m_nConnID);
        }

        public int GetSavedLang()
        {
            int nLang = -1;
            // Re-reading EnabLangDB also overwrites m_bEnabLangDB, so calling this changes which
            // path Get takes.
            int nVal = GetPrivateProfileInt("SETTINGS", "EnabLangDB", 1, m_strIniPath);
            m_bEnabLangDB = (nVal != 0);
            if (m_bEnabLangDB)
            {
                nLang = GetPrivateProfileInt("SETTINGS", "Lang", 0, m_strIniPath);
            }
            // -1 means the database is disabled in the INI; otherwise this is the saved Lang, or 0
            // if the key is absent.
            return nLang;
        }

        //
        // other MVX Queue directory
        //
        public String OtherQueueDirectory(String strIniPath)
        {
            String strPath = "";
            // Works from m_strIniPath. For a path ending in ULSMVX\UCPINFO.INI it returns the same
            // file name under a sibling ULSILS folder, and the reverse. A path with no separator,
            // or whose only backslash is its first character, gives "".
            int nPos = m_strIniPath.LastIndexOf("\\");
            if (nPos > 0)
            {
                strPath = m_strIniPath.Substring(0, nPos);
                int nName = strPath.LastIndexOf("\\");
                if (nName > 0)
                {
                    nName++;
                    String strName = strPath.Substring(nName);
                    // Any parent folder other than ULSILS maps to ULSILS, so a folder of another
                    // name also looks for a ULSILS sibling.
                    if (strName == "ULSILS")
                    {
                        strPath = strPath.Substring(0, nName) + "ULSMVX";
                    }
                    else
                    {
                        strPath = strPath.Substring(0, nName) + "ULSILS";
                    }
                    // Returns "" unless both the sibling folder and its INI file exist; callers
                    // test Length to skip it.
                    if (Directory.Exists(strPath))
                    {
                        strPath += m_strIniPath.Substring(nPos);
                        if (!File.Exists(strPath))
                        {
                            strPath = "";
                        }
                    }
                    else
                    {
                        strPath = "";
                    }
                }
            }
            return strPath;
        }

        public bool SetLang(int nLanguage)
        {
            // An invalid language returns false with nothing written; asking for the current
            // language returns true without any work.
            bool bSet = ValidLanguage(nLanguage);
            if (bSet && m_nLang != nLanguage)
            {
                m_nLang = nLanguage;

                String strLang = nLanguage.ToString();
                // Saved before the database switch, so the INI holds the new language even if
                // SetTextLang fails below.
                WritePrivateProfileString("SETTINGS", "Lang", strLang, m_strIniPath);

                String strOther = OtherQueueDirectory(m_strIniPath);
                if (strOther.Length > 0)
                {
                    WritePrivateProfileString("SETTINGS", "Lang", strLang, strOther);
                }

                // bridge to the other MVX Queue directory
                int nPos = m_strIniPath.LastIndexOf("\\");
                // Repeats the sibling path derivation but only requires the folder, so
                // WritePrivateProfileString can create the sibling INI when it does not yet exist.
                // When the file does exist, the same value is written a second time.
                if (nPos > 0)
                {
                    String strPath = m_strIniPath.Substring(0, nPos);
                    int nName = strPath.LastIndexOf("\\");
                    if (nName > 0)
                    {
                        nName++;
                        String strName = strPath.Substring(nName);
                        if (strName == "ULSILS")
                        {
                            strPath = strPath.Substring(0, nName) + "ULSMVX";
                        }
                        else
                        {
                            strPath = strPath.Substring(0, nName) + "ULSILS";
                        }
                        if (Directory.Exists(strPath))
                        {
                            strPath += m_strIniPath.Substring(nPos);
                            WritePrivateProfileString("SETTINGS", "Lang", strLang, strPath);
                        }
                    }
                }

                if (m_bEnabLangDB)
                {
                    // With the database disabled, the return stays true and only m_nLang and the
                    // INI files change.
                    bSet = SetTextLang(m_nConnID, nLanguage);
                    if (bSet)
                    {
                        SetLangLocale();
                        // Only an empty error string is reloaded; the "????" default is non-empty,
                        // so this normally keeps the current text.
                        if (m_strNotFound == null || m_strNotFound.Length == 0)
                        {
                            String strNotFound = GetSysString(m_strNotFoundID, m_nLang);
                            if (strNotFound != null)
                            {
                                m_strNotFound = strNotFound;
                            }
                            else
                            {
                                m_strNotFound = "????";
                            }
                        }
                    }
                }
            }
            return bSet;
        }

        public bool ValidLanguage(int nLang)
        {
            bool bValid = false;
            // While no count is cached, every language is accepted; Init and SetLang can run
            // before LangCount in that case.
            if (m_nLangCnt == 0)
            {
                bValid = true;
            }
            else if (nLang < m_nLangCnt)
            {
                // Once the count is known, a language needs an index below it and a non-empty name
                // in m_strLangName; if the list is not built yet, every language is rejected.
                if (m_strLangName != null && m_strLangName.Length > 0)
                {
                    if (m_strLangName[nLang].Length > 0)
                    {
                        bValid = true;
                    }
                }
            }
            return bValid;
        }


        public String LangName(int nLang)
        {
            String strNam;
            // Indexes past the count give ""; m_strLangName must already be built by InitLangList.
            if (nLang < m_nLangCnt)
            {
                strNam = m_strLangName[nLang];
            }
            else
            {
                strNam = "";
            }
            return strNam;
        }

        public void InitStrings(int nStart, int nEnd)
        {
            try
            {
                // Internal Instance
                short[] wzNull = new short[1] { 0 };
                // The eight ints form four start/end pairs; the first pair gets the caller's range
                // and the remaining pairs stay 0 and -1.
                int[] szRangeArray = new int[] {0, 0, 0, -1, 0, -1, 0, -1};
                szRangeArray[0] = nStart;   // start of UISTD range
                szRangeArray[1] = nEnd;     // end of UISTD range

                // The two table names are joined with a comma into one null-terminated UTF-16
                // list. The appended "\0" plus the 2-byte null written below give two terminators:
                // "Lang_params,Sys_strings" is 23 characters, 24 with "\0", in a 50-byte block.
                String strParams = strLangParams;
                strParams += ",";
                strParams += strSysStrings;
                strParams += "\0";
                int nBytes = strParams.Length;
                IntPtr ipParams = Marshal.AllocHGlobal(2 * nBytes + 2); 
                Thread.Sleep(m_nMaxStrLen);
                Marshal.Copy(strParams.ToCharArray(), 0, ipParams, nBytes);
	            Marshal.Copy(wzNull, 0, ipParams + (2 * nBytes), 1);

                //
                // try current and application directory for database
                //
                String strOds = Directory.GetCurrentDirectory();
                // The working folder is tried first. The executable folder is used without an
                // existence check, so a missing file there shows up as a zero connection ID.
                strOds += @"\Camera_text.ods";
                if (!File.Exists(strOds))
                {
                    strOds = m_strExecPath;
                    strOds += @"\Camera_text.ods";
                }
                nBytes = strOds.Length; 
                IntPtr ipOds = Marshal.AllocHGlobal(2 * nBytes + 2); 
                Marshal.Copy(strOds.ToCharArray(), 0, ipOds, nBytes);
	            Marshal.Copy(wzNull, 0, ipOds + (2 * nBytes), 1);

                m_nConnID = TextInit(ipOds);
                // On failure both buffers are freed and the method returns before any string is
                // loaded, leaving m_nConnID 0 so Cleanup skips TextClose.
                if (m_nConnID == 0)
                {
                    String strError = "Error opening text table.";
                    CameraMessageBox dlgError = new CameraMessageBox();
                    dlgError.MessageBoxError("ERROR", strError, 0);
                    dlgError.ShowDialog();
                    dlgError.Dispose();
                    Marshal.FreeHGlobal(ipParams);
                    Marshal.FreeHGlobal(ipOds);
                    return;
                }
                // initialize the offsets to zero
                // the default Ids are the known values
                // Range and System Strings are already correct
                SetOffsets(m_nConnID, 0, 0);

                String strKey = deObfuscate("");
                nBytes = strKey.Length;
                IntPtr ipKey = Marshal.AllocHGlobal(2 * nBytes + 2); 
                Marshal.Copy(strKey.ToCharArray(), 0, ipKey, nBytes);
	            Marshal.Copy(wzNull, 0, ipKey + (2 * nBytes), 1);
                // The result of CheckManifest is not examined, so loading continues either way.
                CheckManifest(m_nConnID, ipKey);

                Thread.Sleep(m_nMaxStrLen);
                // InitTextData gets the language chosen in Init and the range array. A count of 0
                // or less shows an error, but loading continues and both buffers are freed either
                // way.
                m_nStrCnt = InitTextData(m_nConnID, m_nLang, m_nDefLang, szRangeArray, ipParams);
                if (m_nStrCnt <= 0)
                {
                    String strErr = "InitTextData returned " + m_nStrCnt.ToString();
                    CameraMessageBox dlgMessage = new CameraMessageBox();
                    dlgMessage.MessageBoxError("Camera Registration", strErr, 0);
                    dlgMessage.ShowDialog();
                    dlgMessage.Dispose();
                }
                Marshal.FreeHGlobal(ipParams);
                Marshal.FreeHGlobal(ipOds);

                // The default language and error string ID are read only after the data is loaded;
                // an error ID of 0 keeps the current not-found text.
                m_nDefLang = GetLangOpt(strLangParams, "Default Language");
                // Runs after the connection is open, because it may query the library for the
                // language count and names.
                InitLangList();

                m_strNotFoundID = (uint)GetLangOpt(strLangParams, "Error String");
                if (m_strNotFoundID > 0)
                {
                    m_strNotFound = GetSysString(m_strNotFoundID, m_nLang);
                }

                SetLangLocale();
            }
            catch (Exception e)
            {
                String strE = "TransText InitStrings: ";
                strE += e.Message;
                CameraMessageBox dlgMessage = new CameraMessageBox();
                dlgMessage.MessageBoxError("ERROR", strE, 0);
                dlgMessage.ShowDialog();
                dlgMessage.Dispose();
            }
        }

        public String GetVersionString()
        {
            String strVersion;
            StringBuilder strBld = new StringBuilder(51);
            int nVal = GetLangOpt(strLangParams, "Version");
            int[] nDig = new int[4];
            for (int i = 3; i >= 0; i--)
            {
                nDig[i] = nVal % 100;
                nVal = nVal / 100;
            }
            strBld.AppendFormat(nDig[0].ToString("##."));
            strBld.AppendFormat(nDig[1].ToString("0#."));
            strBld.AppendFormat(nDig[2].ToString("0#"));
            if (nDig[3] != 0)
            {
                strBld.Append(".");
                strBld.AppendFormat(nDig[3].ToString("0#"));
            }
            strVersion = strBld.ToString();
            return strVersion;
        }

        public String GetDateString()
        {
            int[] nDayMax = new int[12] { 31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
            String[] strMon = new String[12] { "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };
            String strDate;
            StringBuilder strBld = new StringBuilder(51);
            int nVal = GetLangOpt(strLangParams, "Date");
            // Reads the option as a packed integer: the day is in the last two digits, the month
            // in the two before them, and the year in the rest.
            int nDay = nVal % 100;
            if (nDay < 1) nDay = 1;
            nVal = nVal / 100;
            int nMon = nVal % 100;
            // The month is clamped to 1..12, and the day to at least 1 and at most that month's
            // length, with February allowing 29; e.g. day 31 in month 2 becomes 29.
            if (nMon < 1) nMon = 1;
            else if (nMon > 12) nMon = 12;
            nVal = nVal / 100;
            int nYear = nVal;
            if (nDay > nDayMax[nMon-1]) nDay = nDayMax[nMon-1];
            if (nMon == 2 && nDay == 29)
            {
                // A 29th of February becomes the 28th when the year is not divisible by 4; no
                // century rule is applied.
                if (nYear % 4 != 0) nDay = 28;
            }
            strBld.AppendFormat(nDay.ToString("0#"));
            strBld.Append("-");
            strBld.Append(strMon[nMon-1]);
            strBld.Append("-");
            // The year is padded to at least four digits, so year 999 prints as 0999.
            strBld.AppendFormat(nYear.ToString("000#"));
            strDate = strBld.ToString();
            return strDate;
        }

        public String deObfuscate(String str)
        {
            String strOut;
            int nKey = 13;
            int nLen = str.Length;
            StringBuilder strBld = new StringBuilder(nLen);
            // deObfuscate all characters in the string
	        for (int i = 0; i < nLen; i++) {
		        // Each character is moved into the 0..94 range of printable ASCII, shifted by a
		        // key that starts at 13 and grows by 1 per character, then wrapped once. For
		        // example, 'A' (65) in the first position gives 33+13=46, which is 'N'.
		        int nVal = (int)(str[i]-32) + nKey;
		        if (nVal < 0) {
			        nVal += 95;
		        }
		        else if (nVal >= 95) {
			        nVal -= 95;
		        }
		        strBld.Append((char)(nVal+32));
                nKey++;
	        }
            strOut = strBld.ToString();
            return strOut;
        }
        //
        // data
        //
        private const int MAX_NAME_LEN = 50;
        /// <summary>
        /// 2002 bytes fit m_nMaxStrLen UTF-16 characters (2000 bytes) plus a 2-byte terminator.
        /// </summary>
        private const int m_nBufLen = 2002;             // memory space for text strings
        private const int m_nMaxStrLen = 1000;          // lets this be someone elses responsibility
        /// <summary>
        /// 0 means no open connection; InitStrings sets it and Cleanup resets it.
        /// </summary>
        private uint m_nConnID;      // PelvebexTextDll database connection
        private int m_nLang;          // current language
        /// <summary>
        /// 0 means not yet counted, and ValidLanguage accepts every language while it is 0.
        /// </summary>
        private int m_nLangCnt;       // language count
        private int m_nDefLang;       // default language
        private int m_nMinWrapChars;  // global minimum width of a wrapped message character
        private int m_nStrCnt;        // count of loaded strings
        private bool m_bEnabLangDB;   // enable the feature
        private String[] m_strLangName;// language name array
        private UInt32 m_strNotFoundID;// string ID of error text
        private String m_strIniPath;  // camera status INI path
        String m_strExecPath;
        String[] szDefLanguage;
        /// <summary>
        /// Returned by Get(int) for unfound text; replaced by the database's error string when one
        /// is configured.
        /// </summary>
        private String m_strNotFound = "????";  // default error message field;
        private IntPtr m_ipText;
        // localized numeric parse and format interface
        private CultureInfo cInfo;
        /// <summary>
        /// Set by SetLangLocale to the current language's number format, for callers that parse or
        /// format numbers; null until that succeeds.
        /// </summary>
        public NumberFormatInfo nfInfo;

        String strLangParams = "Lang_params";
        String strSysStrings = "Sys_strings";

        /// <summary>
        /// English fallback text, indexed from ID.TT_CAMERAHEADER by Get. Entries map to IDs by
        /// position, so inserting one shifts every later ID.
        /// </summary>
        String[] strResource = new String[]
        {
	        "Universal Camera Registration", // MSG_UCR
	        "Registration Mark Setup",       // STR_UCR_SET_SET
	        "Teach Registration Mark ROI",   // STR_UCR_SET_TEACH
	        "Teach Registration Locations",  // STR_UCR_SET_FIND
	        "Run Mode",                      // RADIO_RUN
	        "Test Mode",                     // RADIO_TEST
	        "Pause Mode",                    // RADIO_PAUSE
	        "Generate Registration Mark",    // CHECK_ZERO
	        "Invert - Light Foreground / Dark Background", // CHECK_INVERT
	        "Save Settings",                 // SAVE_SET_SAVE
	        "Teach\n Custom",                // TEACH_CUSTOM

	        "Save",                          // CAP_SAVE
	        "Close",                         // CAP_CLOSE
	        "Capture and Crop",              // CAP_CROP
	        "Save Crop",                     // CAP_SAVE_CROP
	        "Goto Registration Mark",        // MSG
	        "Capture Location",              // CAPLOC
	        "Save Location",                 // SAVLOC
	        "Undo",                          // UNDO
	        "Goto",                          // GOTO
	        "Calibrate",                     // TEACH_CAL
	        "Do Not Scale",                  // CAL_NO_SCALE

	        "Save Camera Calibrations",      // SAVE_CAL_SAVE
	        "Display Cross-hair",            // CROSSHAIR
	        "Save Offset"                    // OFFSET_SAVE
        };
    }
}
