namespace CameraRegistrationGui.TransText {
    using System;

    /// <summary>
    /// System text IDs
    /// </summary>
    public class SYSTEXT {

        // Transtext base text IDs
        /// <summary>TextID for headder string in tra file</summary>
        public const uint LOCALE = 10001;
        /// <summary> System Text changeable</summary>
        public const uint LANGNAME = 10002;
        /// <summary> Label used when string table entry is empty.</summary>
        public const uint NOTFOUND = 10003;
        /// <summary>Flag(Value at key 'ENABLED') showing that the resource file is utilized</summary>
        public const uint ENABLED = 10004;
        /// <summary> Input Text: Field name</summary>
        public const uint FIELDNAME = 10005;
        /// <summary> Puncture mark.  Not use</summary>
        public const uint PUNCT = 10006;
        /// <summary> 
        /// String added before the original word when the source language is 1st.
        /// Not Use.
        /// </summary> 
        public const uint COPYOF = 10007;
        /// <summary>ID at number 11 </summary> 
        public const uint LOCID = 10011;

    }


    /// <summary>
    /// Text format flags
    /// </summary>
    public class FMT {

        /// <summary> default initial caps </summary>
        public const uint CAP_DEFAULT = 0x00000000; 
        /// <summary> all caps </summary>
        public const uint CAP_ALL     = 0x40000000; 
        /// <summary> no caps </summary>
        public const uint CAP_NONE    = 0x80000000; 
        /// <summary> first letter caps </summary>
        public const uint CAP_1ST     = 0xC0000000;  

        /// <summary> No suffix </summary>
        public const uint SFX_NONE     = 0x00000000;  
        /// <summary> ":" </summary>
        public const uint SFX_COLON    = 0x08000000;  
        /// <summary> "..." </summary>
        public const uint SFX_ELLIPSIS = 0x10000000;  
        /// <summary> "-" </summary>
        public const uint SFX_DASH     = 0x18000000;  
        /// <summary> "?" </summary>
        public const uint SFX_QUESTION = 0x20000000;  
        /// <summary> "!" </summary>
        public const uint SFX_EXCLAM   = 0x28000000;  
        /// <summary> "." </summary>
        public const uint SFX_PERIOD   = 0x30000000;  
        /// <summary> "Enter Key" </summary>
        public const uint SFX_NEWLINE  = 0x38000000;  

        /// <summary> "&amp;" At first of string </summary>
        public const uint PFX_AMPERSAND = 0x04000000;

        /// <summary> Not use </summary>
        public const uint REM_NEWLINE = 0x02000000;
        /// <summary> Not use </summary>
        public const uint WRAP_LINE   = 0x00800000;
        /// <summary> Not use </summary>
        public const uint RESIZE_OK   = 0x00400000;
        /// <summary> Not use </summary>
        public const uint MOD_FONT    = 0x00010000;


    }

    /// <summary>
    /// Masks that split a 32-bit format word into its fields. For example, 0x48000000 | 123 gives
    /// CAP_FLAG 0x40000000 (CAP_ALL), SFX_FLAG 0x08000000 (SFX_COLON) and TEXT_ID 123. No mask here
    /// covers PFX_AMPERSAND (0x04000000) or REM_NEWLINE (0x02000000), so those bits must be tested
    /// directly.
    /// </summary>
    internal class MASK {
        /// <summary>
        /// These are the top two bits. The four CAP_ values are its only settings, so compare the
        /// masked value for equality rather than testing single bits.
        /// </summary>
        public const uint CAP_FLAG = 0xC0000000;
        /// <summary>
        /// These are three bits for eight suffix codes. SFX_DASH (0x18000000) shares bits with
        /// SFX_COLON and SFX_ELLIPSIS, so compare the whole masked value.
        /// </summary>
        public const uint SFX_FLAG = 0x38000000;
        /// <summary>
        /// This mask covers WRAP_LINE, RESIZE_OK and MOD_FONT.
        /// </summary>
        public const uint TXT_CTRL = 0x00FF0000;
        /// <summary>
        /// IDs must fit in 16 bits (0 to 65535). SYSTEXT IDs such as 10011 fit.
        /// </summary>
        public const uint TEXT_ID  = 0x0000FFFF;
    }
}
