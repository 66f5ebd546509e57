/*
 * Turns frames from a Capture graph into bitmaps. Grab asks the base class for one frame, copies
 * its rows into a 24-bit Bitmap, flips it upright and saves it as snapshot.bmp under
 * Camera.IniPath. For a still view, Grab also keeps a copy and shuts the camera down.
 * DrawStillImage later loads that file back into an Image, deleteSnapShot removes it, and
 * ResizeProportionally and BlendImages draw images into bitmaps the caller supplies. nCaptureState
 * gates grabbing: it becomes live only when the base found the requested device, and a still-view
 * grab returns it to normal.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;

namespace CameraRegistrationGui
{
    public class Imaging : Capture
    {
        /// <summary>
        /// Settings the base was built from; only IniPath is read afterwards, to place
        /// snapshot.bmp.
        /// </summary>
        private CameraDevice Camera;
        /// <summary>
        /// Used only inside DrawStillImage, and null again once it returns.
        /// </summary>
        private System.IO.MemoryStream memoryStream = null;
        /// <summary>
        /// Frame from the latest grab; it is disposed at the start of the next one.
        /// </summary>
        private Bitmap CapturedBitmap = null;
        private System.Drawing.Image imgCapturedImage = null;

        public System.Drawing.Image CapturedImage
        {
            get { return imgCapturedImage; }
            set { imgCapturedImage = value; }
        }
        
        public int ImCaptureState
        {
            get { return nCaptureState; }
            set { nCaptureState = value;   }
        }
    
         /// <summary>
         /// normal makes Grab return false at once; live allows grabbing.
         /// </summary>
         private int nCaptureState = (int)CameraDevice.capState.normal;
         
 
        #region Methods
        /// <summary>
        /// Passes the camera settings to Capture, which builds a graph only when hControl is not
        /// null; the resulting device name decides the state. On a mismatch the object disposes
        /// itself at once and stays in normal state.
        /// </summary>
        public Imaging(CameraDevice camera, Control hControl)
            : base(camera.VideoDeviceNum, camera.VideoWidth, camera.VideoHeight,
            camera.VideoBitsPerPixel, hControl, camera.VideoDeviceName)
        {
            Camera = camera;
        
            if (VideoDevice != camera.VideoDeviceName)
            {
                // no video device found on system
                nCaptureState = (int)CameraDevice.capState.normal;
                Dispose();
                return;
            }

            //state the initialized capture object 
            nCaptureState = (int)CameraDevice.capState.live;
            
        }
        #endregion

        ~Imaging()
        {
            Dispose();
        }

        /// <summary>
        /// Makes a deep copy by a BinaryFormatter round trip: it serializes this object into a
        /// memory stream, rewinds to the start and deserializes a new object. This works only when
        /// the object's type and fields are serializable.
        /// </summary>
        public object Clone(){
				object targetDeepCopyObj;
				BinaryFormatter formatter =
				new BinaryFormatter();
				using (Stream stream=new MemoryStream())
				{
					formatter.Serialize(stream, this);
					stream.Seek(0, SeekOrigin.Begin);
                    targetDeepCopyObj = formatter.Deserialize(stream);
                  
				}
				return targetDeepCopyObj;
			}

           
        #region Public functions
        /// <summary>
        /// Returns false only in normal state; otherwise it returns true unless an exception
        /// escapes, and shows a wait cursor meanwhile. A live view keeps the graph running and the
        /// frame in CapturedBitmap. A still view copies the frame to CapturedImage, disposes the
        /// bitmap and the graph, and leaves the state normal, so later calls return false.
        /// </summary>
        public bool Grab(bool bStillView)
        {
            if (nCaptureState == (int)CameraDevice.capState.normal)
                return false;
            Cursor.Current = Cursors.WaitCursor;
            if( CaptureSnapShot(ref CapturedBitmap, bStillView))
            {
                //Clean captured bitmap
                if (bStillView == true)
                {
                    // Device is in stop state, free the allocated bitmap   
                    imgCapturedImage = (Image)CapturedBitmap.Clone();
                    // The clone is taken before the bitmap is disposed, so CapturedImage outlives
                    // it.
                    nCaptureState = (int)CameraDevice.capState.normal;
                    CapturedBitmap.Dispose();    
                    Dispose();
                }
            }
            Cursor.Current = Cursors.Default;
            return true;
            
        }
        #endregion

         #region Private functions
        /// <summary>
        /// Frees any previous bitmap and leftover buffer, then takes a fresh buffer from SnapShot.
        /// It copies the buffer row by row into a new 24-bit bitmap, flips it, writes snapshot.bmp
        /// and frees the buffer. It returns false only when SnapShot hands back no buffer;
        /// SnapShot's exceptions propagate.
        /// </summary>
        private bool CaptureSnapShot(ref Bitmap VideoBitmap, bool bStillView)
        {
            bool isCapturesnapshot = false;
            
            if (VideoBitmap != null)
            {
                VideoBitmap.Dispose();
            }
            if (m_ipBuffer != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_ipBuffer); m_ipBuffer = IntPtr.Zero;
            }
            m_ipBuffer = base.SnapShot();
            if (m_ipBuffer == IntPtr.Zero)
            {
                return isCapturesnapshot;
            }
            else
            {
                // The rows are copied in through LockBits: Mono's GDI+ reads a 24-bit buffer handed
                // to the Bitmap constructor as 4 bytes a pixel, and the buffer is freed below.
                VideoBitmap = new Bitmap(this.Width, this.Height, PixelFormat.Format24bppRgb);
                // The lock uses the same 24-bit format, so bits.Stride is GDI+'s row pitch for
                // that format.
                BitmapData bits = VideoBitmap.LockBits(new Rectangle(0, 0, this.Width, this.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                byte[] row = new byte[this.Stride];
                // Each row passes through the managed array. Row y starts at y × Stride in the
                // source and at y × bits.Stride in the bitmap; with 2112-byte rows, row 2 starts
                // at byte 4224.
                for (int y = 0; y < this.Height; y++)
                {
                    Marshal.Copy(m_ipBuffer + y * this.Stride, row, 0, this.Stride);
                    Marshal.Copy(row, 0, bits.Scan0 + y * bits.Stride, this.Stride);
                }
                VideoBitmap.UnlockBits(bits);
                Console.Write("bitmap {0} {1} {2}\n",Width, Height, VideoBitmap);
                // Rotate180FlipX is a vertical flip; it turns the DIB's bottom-up row order, used
                // when the header height is positive, right side up.
                VideoBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
                Console.Write("save snap shot {0} {1}\n", Camera.IniPath, m_ipBuffer);
                string strFileName =  Camera.IniPath + "snapshot.bmp";
                // Overwrites any earlier snapshot.bmp; DrawStillImage and deleteSnapShot use the
                // same path.
                VideoBitmap.Save(strFileName);
                Marshal.FreeCoTaskMem(m_ipBuffer);
                m_ipBuffer = IntPtr.Zero;
                isCapturesnapshot = true;
            }
            
            return isCapturesnapshot;
        }


        /// <summary>
        /// Removes the file that CaptureSnapShot writes, if it exists.
        /// </summary>
        public void deleteSnapShot()
        {
            string strFileName = Camera.IniPath+"snapshot.bmp";
            if (System.IO.File.Exists(strFileName))
            {
                System.IO.File.Delete(strFileName); //Remove the file
            }
        }

        /// <summary>
        /// Loads snapshot.bmp into newImage and returns true. It returns false and leaves newImage
        /// alone when the file is missing or memoryStream is still set. The file is read whole into
        /// memory and closed before the image is decoded.
        /// </summary>
        public bool DrawStillImage(ref System.Drawing.Image newImage)
        {
            bool bImageDrawn = false;
            string strFileName = Camera.IniPath + "snapshot.bmp";
            if (System.IO.File.Exists(strFileName))
            {
                int offset = 0;
                int count = (int)new FileInfo(strFileName).Length;

                FileStream fstream = new FileStream(strFileName,FileMode.Open, FileAccess.Read);
                // Create a byte array of correct size
                byte[] myBytes = new Byte[count];
                // Read block of bytes from stream into the byte array
                fstream.Read(myBytes,offset, count);
                // And finally when you have filled the array with config info, close the filestream
                fstream.Close(); 
                fstream.Dispose();
                if (this.memoryStream == null)
                {
                    this.memoryStream = new MemoryStream(myBytes);

                    if (memoryStream != null)
                    {
                        // A copy, so that the image outlives the stream it is read from.
                        using (Image streamImage = Image.FromStream(memoryStream))
                            newImage = new Bitmap(streamImage);
                        memoryStream.Dispose(); 
                        memoryStream=null;
                        bImageDrawn = true;
                    }
                }
            }
            return bImageDrawn;
        }

 
        //Resize with respect to width and height. Resize image to fit in box given the size
        public Bitmap ResizeProportionally(Image newImage, Bitmap newBitmap, int w, int h)
        {
            // Clears newBitmap to white and draws the whole image stretched into the w × h
            // rectangle at the origin; the aspect ratio is kept only when w/h matches the
            // source's. If either argument is null, newBitmap is returned untouched.
            if (newImage != null && newBitmap != null)
            {
                Graphics drw;
                drw = Graphics.FromImage(newBitmap);

                // Initialize the Graphics drawing element with a
                // white background

                drw.Clear(Color.White);
                drw.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                drw.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                drw.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                drw.DrawImage(newImage, new Rectangle(0, 0, w, h));
                drw.Dispose();
            }
            return newBitmap;
            
        }

        //To add two different images
        public Bitmap BlendImages(Image newImage, Bitmap foreBitmap, Bitmap backBitmap, int w, int h)
        {
            // Clears newImage to white, then draws backBitmap and foreBitmap into the same w × h
            // rectangle, so the foreground covers the background except where its pixels are
            // transparent. newImage must be a Bitmap for the cast on return.
            if (newImage != null && foreBitmap != null)
            {
                Graphics drw;
                drw = Graphics.FromImage(newImage);

                // Initialize the Graphics drawing element with a
                // white background

                drw.Clear(Color.White);
                drw.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                drw.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                drw.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                drw.DrawImage(backBitmap, new Rectangle(0, 0, w, h));
                drw.DrawImage(foreBitmap, new Rectangle(0, 0, w, h));
                drw.Dispose();
            }
            return (Bitmap)newImage;

        }
        #endregion
    }
}
