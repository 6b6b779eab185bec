/*
 * Holds a set of ID strings as public fields, which callers can reassign after construction.
 */
using System.Windows.Forms;
using System.Web;

using System.Data.Common;


namespace Aldedex
{
    public class ResvData
    {
        public string PMSID;

        public string uniqueID;
        public string bookingID;

        public string modifyID;

        public string cancelID;

        /// <summary>
        /// Omitted uniqueID and bookingID default to "ERROR", while PMSID, modifyID and cancelID
        /// default to empty strings.
        /// </summary>
        public ResvData(string uniqueID = "ERROR", string bookingID = "ERROR", string PMSID = "", string modifyID = "", string cancelID = "")
        {
            this.bookingID = bookingID;
            this.PMSID = PMSID;
            this.modifyID = modifyID;
            this.cancelID = cancelID;
            this.uniqueID = uniqueID;
        }

    }
}
