/*
 * Handles the camera.ini and zoom.ini files kept in a ULSDAT folder under the all-users
 * application data path, and detects a second running instance. WriteCameraDeviceIni probes device
 * numbers with Imaging objects built without a control, so only device names are compared, then
 * writes whether the expected camera was found. GetPELVEBEXDirectory builds every path used here,
 * and GetFiducialPixLocations reads one comma-separated point from zoom.ini. IsApiAlreadyRunning,
 * AnotherInstanceRunning and CloseTheHandle create, test and release a named mutex whose handle is
 * kept in hAppMutex.
 */
using System;
using System.Drawing;
using System.IO; 
using System.Media;
using System.Runtime.InteropServices;

namespace CameraRegistrationGui
{
    class FileUtilities 
    {
         #region Variables
        private const int CSIDL_COMMON_DOCUMENTS = 0x002e;
        private const int CSIDL_COMMON_APPDATA = 0x0023;  // Application Data for all users, which is \Documents and Settings\All Users\Application Data
        /// <summary>
        /// Shared by all instances and replaced on each GetPELVEBEXDirectory call.
        /// </summary>
        static System.Text.StringBuilder sbPath;
        /// <summary>
        /// Chooses the lower default resolution in the constructor; nothing here changes it, so 704
        /// × 480 is used.
        /// </summary>
        private bool bLowRes = true;
        private string strDevice;
        /// <summary>
        /// Mutex handle kept while no other instance was detected; CloseTheHandle releases it.
        /// </summary>
        private IntPtr hAppMutex = IntPtr.Zero;
        
        //Imaging
        private Imaging imaging;
        /// <summary>
        /// Default camera settings, filled in by the constructor and handed to each probing Imaging
        /// object.
        /// </summary>
        private CameraDevice Camera;
        #endregion

        #region API
        [DllImport("kernel32.dll")] 
        public static extern bool WritePrivateProfileString(string sSectionName, string sKeyName, string sValue,string sFileName);

        [DllImport("kernel32.dll")]
        public static extern bool WritePrivateProfileInt(string sSectionName, string sKeyName, string sValue, string sFileName);

        [DllImport("kernel32.dll")]
        public static extern int GetPrivateProfileString(string sSectionName, string sKeyName, string lpDefault,System.Text.StringBuilder lpReturnedString,int nSize, string sFileName);

        [DllImport("kernel32.dll")]
        public static extern uint GetLastError();
		
		[DllImport("shfolder.dll", CharSet = CharSet.Auto)]
		internal static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, System.Text.StringBuilder lpszPath);

         [DllImport("kernel32", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern Int32 CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateMutex(IntPtr lpSecurityAttributes, bool initialOwner, string name);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(HandleRef hwnd, int msg, IntPtr wparam, IntPtr lparam);
        #endregion
       
        #region Public Methods
        /// <summary>
        /// Fills Camera with fixed defaults: device 0, the resolution chosen by bLowRes, 8 bits a
        /// pixel, and the device name that WriteCameraDeviceIni looks for.
        /// </summary>
        public FileUtilities()
        {
            //Used to create camera.ini using hardcoded default values
            Camera.VideoDeviceNum = 0;
            Camera.VideoWidth = bLowRes ? 704 : 1280;
            Camera.VideoHeight = bLowRes ? 480 : 1024;
            Camera.VideoBitsPerPixel = 8;
            Camera.VideoDeviceName = "Videology USB-C Camera";
        }
        ~FileUtilities()
        {
        }
        /// <summary>
        /// When the expected device is found, writes Camera=1, CameraName and Version to [SETTINGS]
        /// in camera.ini; otherwise it writes only Camera=0.
        /// </summary>
        public void WriteCameraDeviceIni(bool bConsole)
        {
            int MAX_COUNT = 3;
            string strSection = "";
            string strKey_Name = "";
            string strKey_Value = "";
            string strCameraIni = "";
            string DirectoryPath = "";

           //Check if video device is available
            do
            {
                // Each pass tries the current number and, on a mismatch, the next one. For
                // example, with the device at index 2, pass 1 tries 0 then 1, and pass 2 tries 1
                // again, then 2, and breaks. With no match, the loop ends once the number reaches
                // 3 and strDevice stays unset.
                imaging  = new Imaging(Camera, null);
                if (Camera.VideoDeviceName != imaging.VideoDevice)
                {
                    ++Camera.VideoDeviceNum;
                    imaging = new Imaging(Camera, null);

                }

                if (Camera.VideoDeviceName == imaging.VideoDevice)
                {
                    this.strDevice = Camera.VideoDeviceName;    
                    break;
                }
            } while (Camera.VideoDeviceNum < MAX_COUNT);

           
		    // Returns the common data folder followed by \ULSDAT\, so strCameraIni ends in
		    // \ULSDAT\camera.ini.
		    DirectoryPath = GetPELVEBEXDirectory("ULSDAT", null);  

            strSection = "SETTINGS";
            strKey_Name = "Camera";
             
            strCameraIni = DirectoryPath + "camera.ini";
                   

            // Only a successful probe sets strDevice, so this comparison separates the found case
            // from the not-found case.
            if (strDevice == Camera.VideoDeviceName)
            {
                strKey_Value = "1";

                //To write configuration values to camera.ini file
                FileUtilities.WritePrivateProfileString(strSection, strKey_Name, strKey_Value, strCameraIni);
                strKey_Name = "CameraName";
                strKey_Value = strDevice;
                FileUtilities.WritePrivateProfileString(strSection, strKey_Name, strKey_Value, strCameraIni);
                // The version string comes from the application settings.
                strKey_Value = CameraRegistrationGui.Properties.Settings.Default.Version;
                strKey_Name = "Version";
                FileUtilities.WritePrivateProfileString(strSection, strKey_Name, strKey_Value, strCameraIni);
            }

            else
            {
                strKey_Value = "0";
        
                //To write configuration values to camera.ini file
                FileUtilities.WritePrivateProfileString(strSection, strKey_Name, strKey_Value, strCameraIni);
            }

        }

 

        /// <summary>
        /// Starts from the default path with room for 512 characters and lets SHGetFolderPath write
        /// the common application data folder into the builder. It then appends a backslash, the
        /// folder plus a backslash, and the file name, each only when given. For example,
        /// ("ULSDAT", "zoom.ini") gives &lt;folder&gt;\ULSDAT\zoom.ini, and ("ULSDAT", null) gives
        /// &lt;folder&gt;\ULSDAT\.
        /// </summary>
        public string GetPELVEBEXDirectory(string strFolder, string strAppName)
        {
            //Default directory

            sbPath = new System.Text.StringBuilder("C:\\Documents and Settings\\All Users\\Application Data", 512);
            SHGetFolderPath(IntPtr.Zero, CSIDL_COMMON_APPDATA, IntPtr.Zero, 0, sbPath); 


            sbPath.Append("\\");
            if (strFolder != null)
            {
                sbPath.Append(strFolder);
                sbPath.Append("\\");
            }
            if (strAppName != null)
            {
                sbPath.Append(strAppName);
            }
            return sbPath.ToString();
        }
        //To get the image fidicial location
        public Point GetFiducialPixLocations(int nFidNumber)
        {
            // Returns (0,0) when zoom.ini is missing or the key has no value. Fiducials 0–3 read
            // keys "1"–"4" of [COORDS], and a value such as "120,45" becomes (120, 45). The value
            // must contain a comma, and each coordinate passes through Convert.ToInt16, so it must
            // fit in -32768..32767.
            Point point = new Point(0, 0);
            bool bFileExisted = false;
            //Get file path
            string strFilePath = GetPELVEBEXDirectory("ULSDAT", "zoom.ini");

            if (File.Exists(strFilePath) == true)
                bFileExisted = true;

            if (bFileExisted == true)
            {
                string strSection = "COORDS";
                string strKey = "";
                int MAX_SIZE = 16;
                // MAX_SIZE is passed as nSize, and that count includes the terminator, so at most
                // 15 characters of the value are read.
                System.Text.StringBuilder sbCoords = new System.Text.StringBuilder(MAX_SIZE + 1);
                if (nFidNumber == 0)
                {
                    strKey = "1";
                }
                else if (nFidNumber == 1)
                {
                    strKey = "2";
                }
                else if (nFidNumber == 2)
                {
                    strKey = "3";
                }
                else if (nFidNumber == 3)
                {
                    strKey = "4";
                }
                //To fetch the data from zoom.ini file

                GetPrivateProfileString(strSection, strKey, "", sbCoords, MAX_SIZE, strFilePath);

                if (sbCoords.Length != 0)
                {
                    string imagevalue = sbCoords.ToString();
                    string[] points = imagevalue.Split(new Char[] { ',' });

                    point.X = Convert.ToInt16(points[0]);
                    point.Y = Convert.ToInt16(points[1]);
                }

            }

            return point;
        }

        //Can prevent the application form running more than once. 
        public bool IsApiAlreadyRunning()
        {
            // The same string names the mutex and is the window title that FindWindow looks for.
            string strWndClass = "TheCameraRegistrationGui";
            // Passing the field as the out argument stores the mutex handle in hAppMutex for
            // CloseTheHandle.
            if (AnotherInstanceRunning(out hAppMutex,strWndClass))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates or opens the named mutex without owning it. When the last Win32 error after that
        /// call is 183, it looks for a window with that title. If one exists, it minimizes it and
        /// returns true; otherwise it returns false. In both cases this process's handle is closed.
        /// Any other result keeps the handle and returns false, and exceptions show an error box
        /// and return false.
        /// </summary>
        public bool AnotherInstanceRunning(out IntPtr hAppMutex, string strWndClass)
        {  
            try
            {
                hAppMutex = CreateMutex(IntPtr.Zero, false, strWndClass);
                // GetLastWin32Error reflects CreateMutex here because that import is declared with
                // SetLastError = true.
                if (Marshal.GetLastWin32Error() == 183)
                {
                    IntPtr hWnd = FindWindow(null, strWndClass);
                    if (hWnd != IntPtr.Zero)
                    {
                        // WM_SYSCOMMAND (0x112) with SC_MINIMIZE (0xF020) minimizes the window
                        HandleRef handleRef = new HandleRef(null, hWnd);
                        PostMessage(handleRef, 0x112, (IntPtr)0xF020, IntPtr.Zero);

                        //CloseHandle the handle
                        CloseHandle(hAppMutex);
                        hAppMutex = IntPtr.Zero;
                        return true;
                    }

                    //CloseHandle the handle
                    CloseHandle(hAppMutex);
                    hAppMutex = IntPtr.Zero;
                    return false;
                }
            }
            catch (Exception ex)
            {
                CameraMessageBox camera = new CameraMessageBox();
                 camera.MessageBoxError("Error", ex.Message, 0);  
                hAppMutex = IntPtr.Zero;
            }
            return false;
        }

      

        /// <summary>
        /// Releases the mutex kept by IsApiAlreadyRunning; the zero check makes a second call do
        /// nothing.
        /// </summary>
        public void CloseTheHandle()
        {
            if (hAppMutex != IntPtr.Zero)
            {
                CloseHandle(hAppMutex);
                hAppMutex = IntPtr.Zero;
            }
        }      
        #endregion
    }
}
