/*
 * Numeric identifiers for translated text. RES holds the inclusive start and end bounds of id
 * ranges, and ID numbers the camera screen's strings in one run above those ranges.
 */
namespace CameraRegistrationGui.TransText
{
    enum RES
    {
        STD_START = 12000,
        STD_END = 13999,
        KEY_START = 14000,
        KEY_END = 19999,
        CAT_START = 50000,
        CCAT_START=50900,
        CAT_END = 50999,
        CAT_OFFSET = 50000,
        MAT_START = 51000,
        CMAT_START = 59000,
        MAT_END = 59999,
        /// <summary>
        /// Both offsets equal CAT_START, so subtracting one maps 50000 to 0, 50900 to 900 and 51000
        /// to 1000.
        /// </summary>
        MAT_OFFSET = 50000
    }

    enum ID
    {
        TT_CAMERAHEADER = 60001,
        /// <summary>
        /// Each id is the one before it plus 1, so the run ends with TT_PRCOFF at 60025, below the
        /// TT_CAMMAXID bound.
        /// </summary>
        TT_SETTINGSHDR = TT_CAMERAHEADER + 1,
        TT_TEACHFIDHDR = TT_SETTINGSHDR + 1,
        TT_TEACHLOCATIONHDR = TT_TEACHFIDHDR + 1,
        TT_RUNMODE = TT_TEACHLOCATIONHDR + 1,
        TT_TESTMODE = TT_RUNMODE + 1,
        TT_PAUSEMODE = TT_TESTMODE + 1,
        TT_GENERATE = TT_PAUSEMODE + 1,
        TT_DKBGD = TT_GENERATE + 1,
        TT_SAVESET = TT_DKBGD + 1,
        TT_TEACH = TT_SAVESET + 1,
        TT_SAVE = TT_TEACH + 1,
        TT_CLOSE = TT_SAVE + 1,
        TT_CROP = TT_CLOSE + 1,
        TT_SAVEROI = TT_CROP + 1,
        TT_GOTOREG = TT_SAVEROI + 1,
        TT_CAPTURELOC = TT_GOTOREG + 1,
        TT_SAVELOC = TT_CAPTURELOC + 1,
        TT_UNDO = TT_SAVELOC + 1,
        TT_GOTO = TT_UNDO + 1,
        TT_CALIBRATE = TT_GOTO + 1,
        TT_DONOTSCALE = TT_CALIBRATE + 1,
        TT_SAVECAL = TT_DONOTSCALE + 1,
        TT_UPDATE = TT_SAVECAL + 1,
        TT_PRCOFF = TT_UPDATE + 1,

        TT_CAMMAXID = 69999
    }
};
