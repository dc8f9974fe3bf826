/*
 * Process-wide settings kept as static properties: certificate and key data, VAT rate, rounding
 * digits, the system flag and the selected API endpoint. Every caller shares them with no locking.
 * ZatcaAPI drives the first getAPIDec overload and Is_Simulation, and rounding sets the decimals
 * InvTool rounds to, two by default. UnLookChilkat unlocks the Chilkat library and reports the
 * outcome through Debug.WriteLine.
 */
using System;

namespace ZATCA
{
    public class cCookies
    {

        public static string AppPath { get; set; }
        public static decimal VATPER { get; set; }
        public static string CSR { get; set; }
        public static ZATCA.Entity.ResponseObject CCSID { get; set; }

        public static Chilkat.Cert XCert { get; set; }
        /// <summary>
        /// Defaults to 'N'. InvTool spreads the header discount over lines only when this is 'F'.
        /// </summary>
        public static char ISystem { get; set; } = 'N';
        public static int ZatcaAPI { get; set; }  = 0;
        //ZatcaAPI Appliction API Endpoint to be used 0= Developer API

        public static int rounding { get; set; } = 2;
        public static int l_rounding { get; set; } = 2;
        public static string Base64Certificate { get; set; }
        public static string PrivateKey { get; set; }

        public static object Err { get; set; }
        public static string Secr { get; set; }

        /// <summary>
        /// A failed unlock writes LastErrorText and returns without throwing, so the caller gets no
        /// return value or exception to show failure.
        /// </summary>
        public static void UnLookChilkat()
        {
            Chilkat.Global glob = new Chilkat.Global();
            Boolean success = glob.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
            if (success != true)
            {
                System.Diagnostics.Debug.WriteLine(glob.LastErrorText);
                return;
            }

            // Status 2 is reported as a purchased-code unlock. Any other status after a successful
            // call is reported as trial mode.
            int status = glob.UnlockStatus;
            if (status == 2)
            {
                System.Diagnostics.Debug.WriteLine("Unlocked using purchased unlock code.");
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("Unlocked in trial mode.");
            }
        }

        /// <summary>
        /// Values other than 0, 1 or 2 match no case and return an empty string.
        /// </summary>
        public static string getAPIDec()
        {
            string _Content = "";
            switch (cCookies.ZatcaAPI)
            {
                case 0:
                    {
                        _Content = "Developer API";
                        break;
                    }
                case 1:
                    {
                        _Content = "simulation API";

                        break;
                    }
                case 2:
                    {
                        _Content = "Core API";
                        break;
                    }
            }
            return _Content;
        }

        /// <summary>
        /// Same mapping, keyed by the digit as a string. "1" gives simulation API, while " 1" or
        /// "01" match nothing and return empty.
        /// </summary>
        public static string getAPIDec(String API)
        {
            string _Content = "";
            switch (API)
            {
                case "0":
                    {
                        _Content = "Developer API";
                        break;
                    }
                case "1":
                    {
                        _Content = "simulation API";
                        break;
                    }
                case "2":
                    {
                        _Content = "Core API";
                        break;
                    }
            }
            return _Content;
        }

        /// <summary>
        /// Returns true for every value except 2, so the default 0 also counts as simulation.
        /// </summary>
        public static bool Is_Simulation()
        {
            if (cCookies.ZatcaAPI == 2)
                return false;
            else return true;
        }


    }

}
