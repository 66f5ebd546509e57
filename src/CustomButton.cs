/*
 * A Windows Forms button that paints itself from caller-supplied images instead of the standard
 * look. Each paint picks one image by state in priority order (disabled, pressed, hovered, then
 * the normal Image) and stretches it over the whole control. It then draws white centered text
 * and, when focused, a hatched focus rectangle inset by FHMargin and FVMargin. The mouse overrides
 * set the pressed and hover flags that OnPaint reads, and the focus state remembered from the
 * previous paint triggers one extra repaint when focus changes. The ToolTip's text is set during
 * painting, and the ToolTip is disposed through the components container.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

#endregion

namespace CameraRegistrationGui

{
    public class CustomButton : Button
    {
        /// <summary>
        /// Added to components in the constructor so that Dispose releases it; its text is
        /// refreshed from ToolTipCaption during painting.
        /// </summary>
        private ToolTip ToolTip = new ToolTip();

        #region Fields

        /// <summary>
        /// Horizontal inset of the focus rectangle on each side; with the default 8 on a
        /// 100-pixel-wide button the rectangle starts at x 8 and is 84 wide.
        /// </summary>
        private int _fhmargin = 8;

        /// <summary>
        /// Vertical inset of the focus rectangle; with the default 4 on a 40-pixel-tall button it
        /// starts at y 4 and is 32 tall.
        /// </summary>
        private int _fvmargin = 4;

        private int _margin = 4;

        private int _radius = 12;

        private Point _imageSize = new Point(0,0);
        #endregion

        #region Dispose

        /// <summary>
        /// Disposing components also disposes the ToolTip that the constructor added to it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ( disposing )
                if ( components != null )
                    components.Dispose();

            base.Dispose(disposing);
        }

        #endregion

        #region Designer Code

        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion

        #region MouseOver Property

        private bool _mouseover = false;

        /// <summary>
        /// Setting this repaints the control, but the mouse enter and leave overrides write the
        /// backing field directly without calling Invalidate.
        /// </summary>
        public bool MouseOver
        {
            get
            {
                return _mouseover;
            }
            set
            {
                _mouseover = value;
                Invalidate();
            }
        }

        #endregion
        
        #region Clicked Property
        
        private bool _clicked = false;

        /// <summary>
        /// Read by OnPaint to choose PressImage; the setter repaints, but OnMouseDown and OnMouseUp
        /// set the field directly.
        /// </summary>
        public bool Clicked
        {
            get
            {
                return _clicked;
            }
            set
            {
                _clicked = value;
                Invalidate();
            }
        }

        #endregion

        #region FHMargin Property

        public int FHMargin
        {
            get
            {
                return _fhmargin;
            }
            set
            {
                _fhmargin = value;
            }
        }

        #endregion

        #region FVMargin Property

        public int FVMargin
        {
            get
            {
                return _fvmargin;
            }
            set
            {
                _fvmargin = value;
            }
        }

        #endregion

        #region MMargin Property

        public int MMargin
        {
            get
            {
                return _margin;
            }
            set
            {
                _margin = value;
            }
        }

        #endregion

        #region MRadius Property

        public int MRadius
        {
            get
            {
                return _radius;
            }
            set
            {
                _radius = value;
            }
        }

        #endregion

        #region MouseOverImage Property

        private Image _hoverimg = null;

        public Image HoverImage
        {
            get
            {
                return _hoverimg;
            }
            set
            {
                _hoverimg = value;
            }
        }

        #endregion

        #region MouseClickImage Property
        private Image _pressimg = null;

        public Image PressImage
        {
            get
            {
                return _pressimg;
            }
            set
            {
                _pressimg = value;
            }
        }

        #endregion

        #region DisableImage Property
        private Image _disableimg = null;

        public Image DisableImage
        {
            get
            {
                return _disableimg;
            }
            set{
                _disableimg = value;
            }
        }
        #endregion

        #region ToolTipCaption Property
        private string _toolTipCaption = null;

        public string ToolTipCaption
        {
            get
            {
                return _toolTipCaption;
            }
            set
            {
                _toolTipCaption = value;
            }
        }

        #endregion

        #region ImageSize Property
        
        public Point ImageSize
        {
            get
            {
                return _imageSize;
            }
            set
            {
                _imageSize = value;
            }
        }

        #endregion


        #region Constructors
        /// <summary>
        /// InitializeComponent must run first because it creates the components container that the
        /// ToolTip is added to.
        /// </summary>
        public CustomButton()
        {
            InitializeComponent();
            // Disposed with the button.
            components.Add(ToolTip);
        }

        #endregion

        #region Rendering Code

        /// <summary>
        /// Does not call base.OnPaint, so only what is drawn here appears: the state image, then
        /// the text, then the focus rectangle, each later layer drawn over the earlier ones.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pevent)
        {
            Graphics g = pevent.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Brush textBrush = new SolidBrush(Color.White);
                      

            #region Draw Button Image

            // Disabled wins over every other state; with no DisableImage set, nothing is drawn for
            // the background.
            if (!Enabled)
            {
                if ( DisableImage != null )
                {
                    ResizeImage(DisableImage, g, Size.Width, Size.Height);
                }
            }
            else
            {
                if (Clicked)
                {

                    if (PressImage != null)
                    {
                        ResizeImage(PressImage, g, Size.Width, Size.Height);
                    }
                   
                }
                else
                    if (MouseOver)
                {

                    // A hovered button without a HoverImage falls back to the normal Image;
                    // ResizeImage itself skips a null image.
                    if (HoverImage != null)
                    {
                        ResizeImage(HoverImage, g, Size.Width, Size.Height);

                    }
                        
                    else
                    {
                        ResizeImage(Image, g, Size.Width, Size.Height);

                    }
                    
                }
                else
                {
                    if (Image != null)
                    {
                        ResizeImage(Image, g, Size.Width, Size.Height);
                    }
                   
                }
            }

            #endregion

            #region Show Tooltip
            // The caption is applied during painting, so a change to it takes effect at the next
            // repaint; a null caption leaves any earlier tooltip text in place.
            if (ToolTipCaption != null)
            {
                ToolTip.SetToolTip(this, ToolTipCaption);
            }
            #endregion
         
            #region Draw Button Text

            if (Text != null)
            {
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                // Center alignment at the midpoint places the text in the middle of the control;
                // on a 100 by 40 button it is centered on (50, 20).
                g.DrawString(Text, Font, textBrush, Width / 2, Height / 2, format);                              
                format.Dispose();
            }

            #endregion
            
            #region Draw Focus Rectangle

            if (Enabled)
            {
                if (Focused)
                {
                    Rectangle rect;
                    Brush focusBrush = new HatchBrush(HatchStyle.Percent60, Color.White);
                    Pen focusPen = new Pen(focusBrush);

                    rect = new Rectangle(_fhmargin, _fvmargin, Width - 2*_fhmargin, Height - 2*_fvmargin);
                    g.DrawRectangle(focusPen, rect);

                    focusPen.Dispose();
                    focusBrush.Dispose();
                }

                // When focus has changed since the last paint, one more repaint is queued; on that
                // pass Focused equals WasFocused, so it stops after a single extra paint.
                if (Focused != WasFocused)
                {
                    Invalidate();
                }
            }

            #endregion

            textBrush.Dispose();

            // Recorded after the comparison above so the next paint can detect a focus change; it
            // is updated even while disabled, though the comparison only runs while enabled.
            WasFocused = Focused;

        }

        private bool WasFocused = false;
        #region Helper functions

        /// <summary>
        /// Clears the whole surface to white first, so a partly transparent image shows over white
        /// rather than over earlier drawing. The destination extends one pixel past every edge, so
        /// a 100 by 40 button draws the image at (-1, -1) sized 102 by 42, stretched regardless of
        /// its aspect ratio.
        /// </summary>
        private void ResizeImage(Image newImage, Graphics g, int w, int h)
        {
            if (newImage != null)
            {
                g.Clear(Color.White);
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.DrawImage(newImage, new Rectangle(-1, -1, w + 2, h + 2));
            }
        }

        #endregion

        #region Event Overrides

        protected override void OnMouseEnter(EventArgs e)
        {
           Cursor = Cursors.Hand;
            // Sets the field rather than MouseOver, so no Invalidate is issued from this override.
            _mouseover = true;
           base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            Cursor = Cursors.Arrow;
            _mouseover = false;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            // The pressed state lasts from mouse down to mouse up and is read by OnPaint to select
            // PressImage.
            _clicked = true;
            base.OnMouseDown(mevent);
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            _clicked = false;
            base.OnMouseUp(mevent);
        }

        #endregion

        #endregion
    }
}
