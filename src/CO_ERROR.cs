namespace SolnoVex
{
    // Error codes for CO_Errorcode (BL90 manual, p. 16)
    public enum CO_ERROR
    {
        CO_OK = 00,

        /* Communication */
        ERR_COMM = -01,

        /* Stacker and print erro*/
        ERR_PRINTER_START = -1101,          // printer motor start encoder
        /// <summary>
        /// Has the same value as ERR_PRINTER_START, so the two cannot be told apart when read back.
        /// </summary>
        ERR_STACKER_NOTICKET = -1101,       // stacking feedback error
        ERR_STACKER_TICKETJAM = -1102,      // stacking feedback error
        ERR_PRINTER_NOTICKET = -1201,       // ticket already printed before feeding printer
        ERR_PRINTER_TICKETJAM = -1202,      // ticked transported too slow or faster
        ERR_TRANSP_TICKETJAM = -1302,       // printer finishes print before receiving strobe signal

        /* Retractor and ticket tray */
        ERR_RETRACT_NOTICKET = -1401,		// retracting pulse error
        ERR_RETRACT_TICKETJAM = -1402,		// retracting pulse error
        /// <summary>
        /// Codes are negative so that CO_OK stays the only non-negative result.
        /// </summary>
        ERR_HEAD_POSITION_UNKN1 = -1503,	// erro in ticket tray pulse, replace c* 404014
        ERR_HEAD_POSITION_UNKN2 = -1603,	// ticket inserted before ticket completed backfeed
        ERR_STROBE_TIME_ERROR = -1703,		// strobe triggered in wrong time
        ERR_TRAY_POSITION_ERROR = -1803,	// solenoid tray is obstructed
        ERR_INVALID_PARAMETER = -2003,		// parameterlist invalid
        ERR_INVALID_CO_COMMAND = -2103,		// unknown command
        ERR_RIBBON_ERROR = -2202,           // error in feeding the printer
        ERR_DOWNLOAD_ERROR = -2303,         // bllprint.btm corrupted
        ERR_BARCODESCANNER = -2403,         // no ticked found by internal barcode
        ERR_BARCODEDATA = -2503,            // data parity error in barcode
        ERR_BARCODE = -2504,                // statistical barcode error
        ERR_TICKET_POSITION = -2604,        // ticked not in photo cell position
        ERR_TICKET_JAM_TRAY = -2803,        // tickets in tray jammed
        /// <summary>
        /// Alias of ERR_TICKET_JAM_TRAY; both names give -2803.
        /// </summary>
        ERR_TRAYPOSITION_ERROR = ERR_TICKET_JAM_TRAY,
        ERR_NO_TRAY = -2903,                // tray not ready

        /* Bistable-Printer-BLL-module */
        ERR_BLL_LCA = -3103,                // error in initialization

        /* heating always returns an error later but data
				can be sent to the printer before this error */
        ERR_WARMING_UP = -3203,             // printer head is warming up

        /* Ticket length */
        ERR_TICKET_LENGTH = -3502,          // ticked too small

        /* Flash adapter module */
        ERR_PARAMETER_FLASH = -3603,        // reading paramters from flash failed

        /* general */
        ERR_PRINTER_END = -3700,            // unknown error

        /* Corrections */
        ERR_REVERSE_ON = -9004,             // Reverse mode is switched on

        /* Memory expansion */
        ERR_MEM_EXP_PRESENT = -9104,        // Memory expansion not available
    }
}
