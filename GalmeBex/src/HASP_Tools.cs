/*
 * Checks the program's license against a HASP protection key, either a key on this computer
 * through the Sentinel HASP API or a network license server reached over TCP with short text
 * commands such as "OA1" and "OA4". HASP_LogIn reads the registry settings and the port file,
 * validates the key, copies the fields of its 16-character memo into the static license
 * properties, and then starts a 5-second timer that keeps polling the key or server. Results and
 * failures travel through the shared static fields ErrorDescription, ErrorNumber and ErrorCommand,
 * which several entry points clear first and callers test for an empty string after each step. In
 * local mode a per-folder OA.txt file and a registry list of install folders stop two Windows
 * users from running the program at once.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.NetworkInformation;
using System.IO;
using Aladdin.HASP;
using SafeNet.Sentinel;
using System.Runtime.InteropServices;
using System.Data;
using System.Globalization;
using System.Timers;
using System.Windows.Forms;
using System.Data.SqlServerCe;

namespace GalmeBex
{
    /// <summary>
    /// All state is static, so every caller in the process shares one key session, one polling
    /// timer and one set of error fields.
    /// </summary>
    static class HASP_Tools
    {
        /// <summary>
        /// Compared with the license memo date plus one year; when this value is later, login fails
        /// with the "195" message.
        /// </summary>
        public static DateTime lSystemIssueDate = new DateTime(2021, 8, 24);
        /// <summary>
        /// Set only after a network login and blanked after a local one; the timer uses this
        /// address and sPortNumber to choose between polling the server and retrying the local key.
        /// </summary>
        private static string sHASP_IPAddress = "";
        private static int sPortNumber = 0;
        /// <summary>
        /// Port for the license server, loaded from the parameters file whenever it is still 0.
        /// </summary>
        private static int PortNumber = 0;
        /// <summary>
        /// Counts timer ticks in local mode so that the key login is retried only on every third
        /// tick, about every 15 seconds.
        /// </summary>
        private static int HaspDetectionCounter = 0;

        /// <summary>
        /// Created on the first successful login and never replaced, so later logins reuse the same
        /// timer.
        /// </summary>
        private static System.Timers.Timer aTimer;

        /// <summary>
        /// Stays DateTime.MinValue until a memo has been parsed.
        /// </summary>
        private static DateTime _HASPDate = DateTime.MinValue;
        /// <summary>
        /// These license fields are filled either by SetPropertiesFormMEMO from the key memo or by
        /// the demo branch of HASP_LogIn.
        /// </summary>
        private static LicenseCurrencyTypeENUM _LicenseType = LicenseCurrencyTypeENUM.LicenseTypeENUM_MultyCurrency;
        private static int _Manufacturing = 0;
        private static int _Programming = 0;
        private static int _ManagerialAccounting = 0;
        private static int _CreateTablesAndViews = 0;
        private static int _HASPUsersLimit = 0;

        /// <summary>
        /// Rewritten by the timer on every tick, so it reflects the last poll rather than the login
        /// result.
        /// </summary>
        public static bool HaspExists = true;
        public static string Additional = "";
        public static int IsNetHASP = 0;

        /// <summary>
        /// Shared error state: an empty ErrorDescription means success, and ErrorNumber is set to
        /// 51108 by AnswerAnaize whenever a message appears without a number.
        /// </summary>
        public static string ErrorDescription = "";
        public static string ErrorCommand = "";
        public static int ErrorNumber = 0;

        /// <summary>
        /// Suffix appended to the network commands OA0, OA1, OA2 and OA5; it is empty, "R[" plus
        /// the process session id "]", or "R[" plus a new GUID "]".
        /// </summary>
        private static string RemoteID = "";

        /// <summary>
        /// status is overwritten by each HASP API call and read afterwards by the calling method.
        /// </summary>
        private static Hasp hasp;
        private static HaspStatus status;

private static HaspFeature feature = HaspFeature.Default;
/// <summary>
/// Login scope that limits the key search to the license manager on localhost.
/// </summary>
private static string scope = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><haspscope>" +
                  "    <license_manager hostname=\"localhost\" />" +
                  "</haspscope>";
/// <summary>
/// Holds the decrypted memo for RealHASP_Check and ReadHASPLicenseFromFile; HASP_LogIn declares a
/// local of the same name that hides it.
/// </summary>
private static string MemoReadBuffer = "";


/// <summary>
/// Passed to Hasp.Login and Hasp.GetInfo; the key accepts a session only for the matching vendor
/// code.
/// </summary>
private static string vendorCode = "HASP_VENDOR_CODE_PLACEHOLDER";

        /// <summary>
        /// Controls ProgrammaticalLicenseAnalize: in local mode an empty value skips the
        /// running-process check, in network mode a non-empty value makes each session use a GUID
        /// id.
        /// </summary>
        public static string Remote = "";

        /// <summary>
        /// Shown whenever OA.txt cannot be read, written or deleted, which is how the single-user
        /// guard reports another Windows user's session.
        /// </summary>
        private static string OneUserErrorDescription = "<T>Dorvotro Accounting launched by another Windows user.</T>" +
                                                        "\n<T>To start the system, ask the other user to close Dorvotro Accounting.</T>";

        /// <summary>
        /// Returns true when the license is usable and leaves the reason in ErrorDescription when
        /// it is not. With HASPType true the demo flags from the registry are used and no key,
        /// server or timer is involved; otherwise local mode runs the user guard and the key check,
        /// and network mode sends OA1 and parses the memo in the reply.
        /// </summary>
        public static bool HASP_LogIn(bool HASPType = false)
        {
            // This local hides the static MemoReadBuffer, so the demo flags never reach the shared
            // buffer.
            string MemoReadBuffer = "";

            // The demo value must have at least five characters. With the default "10000",
            // character 0 is "1", so the type is single currency, characters 3 and 4 are "0", so
            // manufacturing and managerial stay 0, and programming is always 1.
            if (HASPType)
            {
                _Manufacturing = 0;
                _ManagerialAccounting = 0;
                MemoReadBuffer = HASP_Tools.GetRegistry("DemoLicense", "10000");
                // Character 0 takes precedence: "11000" still gives single currency, and only a
                // "0" there lets character 1 choose multi-currency; character 2 is not read.
                if (MemoReadBuffer.Substring(0, 1) == "1")
                {
                    _LicenseType = LicenseCurrencyTypeENUM.LicenseTypeENUM_SingleCurrency;
                }
                else if (MemoReadBuffer.Substring(1, 1) == "1")
                {
                    _LicenseType = LicenseCurrencyTypeENUM.LicenseTypeENUM_MultyCurrency;
                }
                else
                {
                    _LicenseType = LicenseCurrencyTypeENUM.LicenseTypeENUM_DualRegisterCurrency;
                }

                if (MemoReadBuffer.Substring(3, 1) == "1") _Manufacturing = 1;
                if (MemoReadBuffer.Substring(4, 1) == "1") _ManagerialAccounting = 1;
                _Programming = 1;

                // The demo path returns before the timer is created, so demo sessions are never
                // polled.
                return true;
            }

            bool HASP_IsLocal;
            string HASP_IPAddress = "";
            string Answer = null;

            HASP_IPAddress = HASP_Tools.GetRegistry("HASP_IP_Address");
            // GetBooleanValue throws for any text other than "true" or "false" in either case, so
            // a malformed HASP_IsLocal value surfaces as an exception here.
            HASP_IsLocal = HASP_Tools.GetBooleanValue(HASP_Tools.GetRegistry("HASP_IsLocal", "true"));

            // The port is re-read from the parameters file on every login, so edits to that file
            // take effect at the next login.
            PortNumber = ReadParametersFile();

            // Cleared so that a local login, or a network login without a remote tag, sends
            // commands with no suffix.
            RemoteID = "";

            if (HASP_IsLocal)
            {
                // The single-user guard runs before the key is touched; on failure its own message
                // is already in ErrorDescription.
                if (!CheckWindowsOtherUser())
                {
                    return false;
                }
                // HASP_Check re-reads the registry and, in local mode, logs in to the key and
                // loads the memo into the static license fields.
                HASP_Tools.HASP_Check();
                if (HASP_Tools.ErrorDescription != "")
                {
                    return false;
                }
                // In local mode this returns false only when the process recorded in the registry
                // is still running under the same name, and in that case ErrorDescription already
                // holds the "199" message.
                if (ProgrammaticalLicenseAnalize(HASPType, HASP_IsLocal))
                {
                    // Example: a license date one year or more before lSystemIssueDate makes the
                    // left side later and the login fails with the "195" text plus both dates.
                    if (lSystemIssueDate > _HASPDate.AddYears(1))
                    {
                        AdditionsAnsver195(_HASPDate);
                    }
                    // A key licensed for more than one user is rejected in local mode; the "196"
                    // message tells the user to switch to network mode.
                    if (HASP_Tools._HASPUsersLimit > 1)
                    {
                        AnswerAnaize("196/");
                    }
                }
                else
                {
                    if (HASP_Tools._HASPUsersLimit > 1)
                    {
                        AnswerAnaize("196/");
                    }
                }
                // Blanking the address and port makes the timer take its local retry path instead
                // of polling a server.
                sHASP_IPAddress = "";
                sPortNumber = 0;
            }
            else
            {
                // In network mode this returns false when Remote is empty; then the two system
                // metrics decide whether the process session id is added to the commands.
                if (!ProgrammaticalLicenseAnalize(HASPType, HASP_IsLocal))
                {
                    int dwFlags, dwReserved, dwSessionID;

                    dwFlags = GetSystemMetrics(0x2001);
                    dwReserved = GetSystemMetrics(0x1000);
                    if (dwReserved != 0 || dwFlags != 0)
                    {
                        System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                        WTSGetActiveConsoleSessionId();
                        // The session id tag lets the server tell apart copies that run in
                        // different Windows sessions on the same computer.
                        RemoteID = "R[" + currentProcess.SessionId.ToString() + "]";
                    }
                }
                // On connection failure Answer is "" and ErrorDescription is set, which the next
                // check catches before Answer is indexed.
                Answer = interactiveWithHASP(HASP_IPAddress, "OA1" + RemoteID);
                sHASP_IPAddress = HASP_IPAddress;
                sPortNumber = PortNumber;
            }
            if (HASP_Tools.ErrorDescription != "")
            {
                return false;
            }
            if (!HASP_IsLocal)
            {
                // A successful reply is "1/" followed by the 16-character memo, which is parsed
                // straight into the static license fields.
                if (Answer.Substring(0, 2) == "1/")
                {
                    if (!SetPropertiesFormMEMO(Answer.Substring(2), ref _HASPDate, ref _HASPUsersLimit, ref _LicenseType, ref _Manufacturing, ref _Programming, ref _ManagerialAccounting, ref _CreateTablesAndViews))
                    {
                        return false;
                    }
                }
                else
                {
                    // Any other reply that AnswerAnaize did not flag is reported as "198", with
                    // the raw reply appended for diagnosis.
                    AnswerAnaize("198/");
                    HASP_Tools.ErrorDescription = "<T>" + HASP_Tools.ErrorDescription + "</T>" + "\r\n" + Answer;
                    HASP_Tools.ErrorNumber = 51108;
                }

                if (lSystemIssueDate > _HASPDate.AddYears(1))
                {
                    AdditionsAnsver195(_HASPDate);
                }
                // A network key reporting a users limit of 0 is rejected with the single-user
                // message.
                if (_HASPUsersLimit == 0)
                {
                    AnswerAnaize("197/");
                }
            }

            if (HASP_Tools.ErrorDescription != "")
            {
                return false;
            }

            // The timer is created only once per process; Elapsed runs on a thread-pool thread and
            // writes the same static fields the login path uses.
            if (aTimer == null)
            {
                aTimer = new System.Timers.Timer(5000);
                aTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                aTimer.Interval = 5000;
                aTimer.Enabled = true;
            }

            return true;
        }

        /// <summary>
        /// Decides whether this launch may proceed and prepares RemoteID. In local mode with Remote
        /// set, it refuses when the previously recorded process is still alive with the same name,
        /// and otherwise records the current process for the next launch; in network mode it only
        /// returns true and creates a GUID id when Remote is set.
        /// </summary>
        private static bool ProgrammaticalLicenseAnalize(bool HASPType, bool HASP_IsLocal)
        {
            if (HASP_IsLocal)
            {
                if (HASP_Tools.Remote == "")
                {
                    return true;
                }

                // GetIntValue also clears ErrorDescription, and an unreadable value yields 0,
                // which skips the running-process check.
                int ProcessId = HASP_Tools.GetIntValue((string)Microsoft.Win32.Registry.GetValue("HKEY_USERS\\.DEFAULT\\Software\\oa", "A5DDD97A-79C8-4F96-838A-40158435B89F", null));
                if (ProcessId != 0)
                {
                    try
                    {
                        // GetProcessById throws when no process has that id; the empty catch lets
                        // a stale record pass.
                        System.Diagnostics.Process OAProcess = System.Diagnostics.Process.GetProcessById(ProcessId);
                        string ExeName = HASP_Tools.GetStringValue((string)Microsoft.Win32.Registry.GetValue("HKEY_USERS\\.DEFAULT\\Software\\oa", "92E7AD78-0C72-4C40-B135-C721620A5BBD", null));
                        // Matching both id and name avoids refusing a launch because an unrelated
                        // process reused the recorded id.
                        if (OAProcess.ProcessName == ExeName)
                        {
                            AnswerAnaize("199/");
                            return false;
                        }
                    }
                    catch
                    {
                    }
                }

                // The current id and name are stored so the next launch can detect this one;
                // HASP_LogOut clears them again.
                System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                try
                {
                    Microsoft.Win32.Registry.SetValue("HKEY_USERS\\.DEFAULT\\Software\\oa", "A5DDD97A-79C8-4F96-838A-40158435B89F", currentProcess.Id.ToString());
                    Microsoft.Win32.Registry.SetValue("HKEY_USERS\\.DEFAULT\\Software\\oa", "92E7AD78-0C72-4C40-B135-C721620A5BBD", currentProcess.ProcessName.ToString());
                }
                catch
                {
                }

            }
            else
            {
                if (HASP_Tools.Remote == "")
                {
                    return false;
                }

                // A new GUID is made on every call, so each network login registers as a separate
                // session.
                RemoteID = "R[" + Guid.NewGuid() + "]";
            }

            return true;
        }

        /// <summary>
        /// These read-only properties return the last parsed values, so they hold defaults until a
        /// login, check or license file read has run.
        /// </summary>
        public static DateTime HASPDate
        {
            get
            {
                return _HASPDate;

            }
        }

        public static LicenseCurrencyTypeENUM LicenseType
        {
            get
            {
                return _LicenseType;

            }
        }

        public static int LicenseManufacturing
        {
            get
            {
                return _Manufacturing;

            }
        }

        public static int LicenseProgramming
        {
            get
            {
                return _Programming;
            }
        }
        public static int LicenseManagerialAccounting
        {
            get
            {
                return _ManagerialAccounting;
            }
        }

        public static int LicenseCreateTablesAndViews
        {
            get
            {
                return _CreateTablesAndViews;
            }
        }

        public static int HASPUsersLimit
        {
            get
            {
                return _HASPUsersLimit;
            }
        }

        /// <summary>
        /// Timer handler with two modes: without a stored server address or port it retries the
        /// local key login every third tick, and with one it sends OA5 to the server and runs the
        /// reply through AnswerAnaize.
        /// </summary>
        private static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (sHASP_IPAddress == "" || sPortNumber == 0)
            {
                HaspDetectionCounter++;
                // On failure the counter is not reset, so after the third tick the login is
                // retried on every tick until it succeeds.
                if (HaspDetectionCounter >= 3)
                {
                    HASPLogin();
                    if (HASP_Tools.ErrorDescription != "")
                    {
                        HASP_Tools.HaspExists = false;
                        return;
                    }
                    HaspDetectionCounter = 0;
                    HASP_Tools.HaspExists = true;
                }
                return;
            }
            string Answer = "";
            TCP_Tools TCP = new TCP_Tools();
            // HaspExists follows only whether the TCP exchange succeeded; an error code in the
            // reply is reported separately through the error fields.
            HASP_Tools.HaspExists = TCP.TCPClient(sHASP_IPAddress, sPortNumber, "OA5" + RemoteID, ref Answer);
            AnswerAnaize(Answer);
        }

        /// <summary>
        /// Ends the session: network mode sends OA2 with the same RemoteID used at login, and local
        /// mode clears the registry process record when the programming flag is 1.
        /// </summary>
        public static void HASP_LogOut()
        {
            string HASP_IPAddress = "";
            bool HASP_IsLocal;

            HASP_IPAddress = HASP_Tools.GetRegistry("HASP_IP_Address");
            HASP_IsLocal = HASP_Tools.GetBooleanValue(HASP_Tools.GetRegistry("HASP_IsLocal", "true"));
            if (!HASP_IsLocal)
            {
                interactiveWithHASP(HASP_IPAddress, "OA2" + RemoteID);
            }
            else
            {
                if (HASP_Tools.LicenseProgramming == 1)
                {
                    try
                    {
                        Microsoft.Win32.Registry.SetValue("HKEY_USERS\\.DEFAULT\\Software\\oa", "A5DDD97A-79C8-4F96-838A-40158435B89F", "");
                        Microsoft.Win32.Registry.SetValue("HKEY_USERS\\.DEFAULT\\Software\\oa", "92E7AD78-0C72-4C40-B135-C721620A5BBD", "");
                    }
                    catch
                    {
                    }

                }
            }


        }

        /// <summary>
        /// Builds the "195" message and appends the issue date and the license date plus one year,
        /// so the user can see which limit was passed.
        /// </summary>
        private static void AdditionsAnsver195(DateTime HASP_Date)
        {
            AnswerAnaize("195/");
            HASP_Tools.ErrorDescription = HASP_Tools.ErrorDescription + "<T>Issue date</T>" + " [" + "<d>" + HASP_Tools.lSystemIssueDate.ToString() + "</d>" + "] > " + "<T>License date</T>" + "[" + "<d>" + HASP_Date.AddYears(1).ToString() + "</d>" + "]";
            HASP_Tools.ErrorNumber = 51108;

        }

        /// <summary>
        /// Same check as HASP_Check but with the location and address given by the caller instead
        /// of read from the registry.
        /// </summary>
        public static bool HASP_Detect(bool HASP_IsLocal, string HASP_IPAddress)
        {
            return RealHASP_Check(HASP_IsLocal, HASP_IPAddress);
        }

        public static bool HASP_Check()
        {
            string HASP_IPAddress = "";
            bool HASP_IsLocal;

            HASP_IPAddress = HASP_Tools.GetRegistry("HASP_IP_Address");
            HASP_IsLocal = HASP_Tools.GetBooleanValue(HASP_Tools.GetRegistry("HASP_IsLocal", "true"));
            return RealHASP_Check(HASP_IsLocal, HASP_IPAddress);
        }
        /// <summary>
        /// Validates the key and loads its memo into the static license fields. Network mode sends
        /// OAD, then OA4 to fetch the memo, then OA0 with RemoteID; local mode logs in to the key
        /// and reads the memo. On failure ErrorDescription gets a suffix naming where the key was
        /// expected.
        /// </summary>
        private static bool RealHASP_Check(bool HASP_IsLocal, string HASP_IPAddress)
        {
            // Starts from a clean error state so that only problems found in this check are
            // reported.
            cleareErrorProps();
            ErrorNumber = 0;

            string Answer = "";
            DateTime ResultDateTime = DateTime.MinValue;

            if (!HASP_IsLocal)
            {
                int dwReserved;

                dwReserved = GetSystemMetrics(0x1000);
                if (PortNumber == 0) PortNumber = ReadParametersFile();
                // The OAD reply is used only for its error check; OA4 below supplies the memo.
                Answer = interactiveWithHASP(HASP_IPAddress, "OAD");
                if (HASP_Tools.ErrorDescription != "")
                {
                    SetPrefixError(HASP_IsLocal);
                    return false;
                }

                Answer = interactiveWithHASP(HASP_IPAddress, "OA4");
                if (HASP_Tools.ErrorDescription != "")
                {
                    SetPrefixError(HASP_IsLocal);
                    return false;
                }
                try
                {
                    // Network mode needs a key with at least two users; a memo with fewer is
                    // rejected with the "197" message.
                    if (Answer.Substring(0, 2) == "1/")
                    {
                        if (SetPropertiesFormMEMO(Answer.Substring(2), ref _HASPDate, ref _HASPUsersLimit, ref _LicenseType, ref _Manufacturing, ref _Programming, ref _ManagerialAccounting, ref _CreateTablesAndViews))
                        {
                            if (_HASPUsersLimit < 2)
                            {
                                AnswerAnaize("197/");
                                HASP_Tools.ErrorDescription = "<T>" + HASP_Tools.ErrorDescription + "</T>";
                                HASP_Tools.ErrorNumber = 51108;
                                return false;
                            }
                        }
                    }
                    else
                    {
                        AnswerAnaize("198/");
                        HASP_Tools.ErrorDescription = "<T>" + HASP_Tools.ErrorDescription + "</T>";
                        HASP_Tools.ErrorNumber = 51108;
                        return false;
                    }
                }
                catch (Exception e)
                {
                    AnswerAnaize("198/");
                    HASP_Tools.ErrorDescription = "<T>" + HASP_Tools.ErrorDescription + "</T>" + e.Message;
                    HASP_Tools.ErrorNumber = 51108;
                }

                // interactiveWithHASP clears the error fields first, so the final check below
                // reflects only the reply to this OA0 command.
                Answer = interactiveWithHASP(HASP_IPAddress, "OA0" + RemoteID);
            }
            else
            {
                // Local failures from HASPLogin, ReadHASPMEMO or the memo parse are left in
                // ErrorDescription for the check below.
                if (HASPLogin())
                {
                    if (ReadHASPMEMO(ref MemoReadBuffer))
                    {
                        SetPropertiesFormMEMO(MemoReadBuffer, ref _HASPDate, ref _HASPUsersLimit, ref _LicenseType, ref _Manufacturing, ref _Programming, ref _ManagerialAccounting, ref _CreateTablesAndViews);
                    }
                }
            }

            if (HASP_Tools.ErrorDescription != "")
            {
                SetPrefixError(HASP_IsLocal);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses a memo of at least 16 characters: day (0-1), month (2-3), year (4-7), currency
        /// digit (8), a two-digit decimal group value (9-10) and a five-digit users limit (11-15).
        /// Example: group "05" is 5, binary "101", padded "0101", giving create-tables 0,
        /// managerial 1, programming 0, manufacturing 1; users "00010" gives 10.
        /// </summary>
        private static bool SetPropertiesFormMEMO(string pMemoReadBuffer, ref DateTime pHASPDate, ref int pHASPUsersLimit, ref LicenseCurrencyTypeENUM pLicenseType, ref int pManufacturing, ref int pProgramming, ref int pManagerialAccounting, ref int pCreateTablesAndViews)
        {
            // Date, type, manufacturing and users are reset before parsing, so a failed parse
            // leaves them at MinValue, single currency and 0; the other three flags keep their
            // previous values.
            pHASPDate = DateTime.MinValue;
            pLicenseType = LicenseCurrencyTypeENUM.LicenseTypeENUM_SingleCurrency;
            pManufacturing = 0;
            pHASPUsersLimit = 0;
            try
            {
                pHASPDate = new DateTime(int.Parse(pMemoReadBuffer.Substring(4, 4)), int.Parse(pMemoReadBuffer.Substring(2, 2)), int.Parse(pMemoReadBuffer.Substring(0, 2)));
                // A currency digit other than 0, 1 or 2 leaves the single-currency default set
                // above.
                switch (int.Parse(pMemoReadBuffer.Substring(8, 1)))
                {
                    case 0:
                        pLicenseType = LicenseCurrencyTypeENUM.LicenseTypeENUM_SingleCurrency;
                        break;
                    case 1:
                        pLicenseType = LicenseCurrencyTypeENUM.LicenseTypeENUM_MultyCurrency;
                        break;
                    case 2:
                        pLicenseType = LicenseCurrencyTypeENUM.LicenseTypeENUM_DualRegisterCurrency;
                        break;
                }

                // Only group values 0 to 15 fit the four binary positions read below; the
                // rightmost bit is manufacturing.
                string LicenseGroups = System.Convert.ToString(Convert.ToInt32(pMemoReadBuffer.Substring(9, 2), 10), 2).PadLeft(4, '0');
                pManufacturing = int.Parse(LicenseGroups.Substring(3, 1));
                pProgramming = int.Parse(LicenseGroups.Substring(2, 1));
                pManagerialAccounting = int.Parse(LicenseGroups.Substring(1, 1));
                pCreateTablesAndViews = int.Parse(LicenseGroups.Substring(0, 1));
                // A memo shorter than 16 characters, or any non-numeric field, throws and is
                // reported as "Failed HASP memo analize".
                pHASPUsersLimit = int.Parse(pMemoReadBuffer.Substring(11, 5));
            }
            catch
            {
                HASP_Tools.ErrorDescription = "Failed HASP memo analize";
                HASP_Tools.ErrorNumber = 51108;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shared 16-byte buffer: ReadHASPMEMO decrypts into it, and SaveHASPLicenseToFile writes
        /// it to disk.
        /// </summary>
        private static byte[] data1;

        /// <summary>
        /// Reads the 16 encrypted bytes of the key's read-write file, decrypts them in place with
        /// the key's own cipher, and returns them as the memo text; it needs a prior successful
        /// HASPLogin so that hasp is set.
        /// </summary>
        private static bool ReadHASPMEMO(ref string pMemoReadBuffer)
        {
            data1 = new byte[16];
            HaspFile myFile = hasp.GetFile(HaspFileId.ReadWrite);
            if (status != HaspStatus.StatusOk)
            {
                HASP_Tools.ErrorDescription = "Failed to get HaspFile object (haspFileMain)";
                HASP_Tools.ErrorNumber = 51108;
                return false;
            }
            pMemoReadBuffer = "";

            myFile.Read(data1, 0, 16);
            status = hasp.Decrypt(data1); //decriptarea memo id
            if (status != HaspStatus.StatusOk)
            {
                HASP_Tools.ErrorDescription = "Failed to get HaspFile Decrypt";
                HASP_Tools.ErrorNumber = 51108;
                return false;
            }


            // ASCII maps each byte to one character, giving the 16-character memo that
            // SetPropertiesFormMEMO expects.
            pMemoReadBuffer = ASCIIEncoding.ASCII.GetString(data1);

            return true;
        }

        /// <summary>
        /// Kept open while this user owns OA.txt; a StreamReader opens the file with read sharing
        /// only, so on Windows another process cannot write or delete it until Close is called.
        /// </summary>
        public static System.IO.StreamReader SheardFileStream;

        /// <summary>
        /// Makes sure a key session exists: the Hasp object is created once, an existing session is
        /// detected with GetSessionInfo, and otherwise Login is tried. When login fails,
        /// DetectHASPDriver decides the message: a missing or old driver keeps its own text, and a
        /// current driver leaves "HASP not found.".
        /// </summary>
        private static bool HASPLogin()
        {
            if (hasp == null)
            {
                hasp = new Hasp(feature);
            }
            string Kid = null;
            status = hasp.GetSessionInfo(Hasp.SessionInfo, out Kid);
            if (status == HaspStatus.StatusOk)
            {
                return true;
            }
            status = hasp.Login(vendorCode, scope);
            // A session that is already open counts as success.
            if (status == HaspStatus.AlreadyLoggedIn)
            {
                return true;
            }
            if (status != HaspStatus.StatusOk)
            {
                if (!DetectHASPDriver())
                {
                    return false;
                }

                HASP_Tools.ErrorDescription = "HASP not found.";
                HASP_Tools.ErrorNumber = 51108;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Connects to the local license manager's admin interface on port 1947 and is created once
        /// per process.
        /// </summary>
        static SafeNet.Sentinel.AdminApi adminApi;

        /// <summary>
        /// Imported under another name so that the wrapper below can catch load failures.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        private static extern int GetSystemMetricsWin32(int nIndex);

        // Where user32 has no GetSystemMetrics (not Windows) there is no remote session to report.
        private static int GetSystemMetrics(int nIndex)
        {
            try { return GetSystemMetricsWin32(nIndex); }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) { return 0; }
        }

        /// <summary>
        /// Returns the session id of the active console; HASP_LogIn calls it without using the
        /// result.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// Returns true when the local license manager reports a "Run-time Package" of version 6.6
        /// or later. Otherwise it sets a message: "no driver" when no version was read, or "old
        /// driver" with the version found.
        /// </summary>
        private static bool DetectHASPDriver()
        {
            string Ver = "";

            try
            {
                if (adminApi == null)
                {
                    adminApi = new SafeNet.Sentinel.AdminApi("localhost", 1947);
                }
                adminApi.connect();
                string Result = "";
                // Asks the admin interface for every license manager element; the reply is
                // searched as plain text below.
                adminApi.adminGet("", "<admin> "
                                    + " <license_manager> "
                                    + "  <element name=\"*\" /> "
                                    + " </license_manager>"
                                    + "</admin>", ref Result);
                int posStart = Result.IndexOf("<name>Run-time Package</name><version>");
                if (posStart != -1)
                {
                    NumberFormatInfo iNumberFormatInfo = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat;
                    string CurrentSystemDecimalSeparator = iNumberFormatInfo.NumberDecimalSeparator;

                    int posEnd = Result.IndexOf("</version>", posStart);
                    // 38 is the length of the search marker, so the substring is the text between
                    // "<version>" and "</version>"; the dot is swapped for the culture's decimal
                    // separator before parsing, so "7.1" reads as 7.1 and passes.
                    Ver = Result.Substring(posStart + 38, posEnd - posStart - 38);
                    if (double.Parse(Ver.Replace(".", CurrentSystemDecimalSeparator)) >= 6.6)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            // Ver stays empty when no package entry was found or when the admin query threw before
            // the version was read.
            if (Ver == "")
            {
                HASP_Tools.ErrorDescription = "<T>No HASP driver detected.</T>" +
                                              "\n<T>Please run</T>: <F></F>\\Utilities\\hasp_reg.bat";
            }
            else
            {
                HASP_Tools.ErrorDescription = "<T>Old HASP driver detected.</T>:" + Ver +
                                              "\n<T>Please run first</T>: <F></F>\\Utilities\\hasp_unreg.bat" +
                                              "\n<T>Than run</T>: <F></F>\\Utilities\\hasp_reg.bat";
            }
            HASP_Tools.ErrorNumber = 51108;
            return false;
        }

        /// <summary>
        /// Adds a line naming where the key was expected, local or network. A message without any
        /// "&lt;T&gt;" tag is first wrapped in one, so every message carries the same tag markup as
        /// the rest of this class; an empty message is left as it is.
        /// </summary>
        private static void SetPrefixError(bool HASP_IsLocal)
        {
            if (HASP_Tools.ErrorDescription == "")
            {
                return;
            }
            if (HASP_Tools.ErrorDescription.IndexOf("<T>") == -1)
            {
                HASP_Tools.ErrorDescription = " <T>" + HASP_Tools.ErrorDescription + "</T>";
            }

            if (HASP_IsLocal)
            {
                HASP_Tools.ErrorDescription = HASP_Tools.ErrorDescription + " \n" + "<T>HASP Location</T>" + " - " + "<T>Your computer</T>";
            }
            else
            {
                HASP_Tools.ErrorDescription = HASP_Tools.ErrorDescription + " \n" + "<T>HASP Location</T>" + " - " + "<T>Computer in network</T>";
            }
        }

        /// <summary>
        /// Fills a table with the sessions the network server reports. Local mode returns true
        /// without touching the table. The OA3 reply is split on "/": the first part holds the
        /// active count after a ";", and every part except the first and last becomes a row.
        /// Example: "h;2/u1;3;x;y/u2/" gives count 2, a four-field row for u1, a one-field row for
        /// u2, and the empty last part is skipped.
        /// </summary>
        public static bool HASP_Users(ref DataTable HASP_Users, ref int ActiveUsersCount)
        {
            string HASP_IPAddress = "";
            bool HASP_IsLocal;

            HASP_IPAddress = HASP_Tools.GetRegistry("HASP_IP_Address");
            HASP_IsLocal = HASP_Tools.GetBooleanValue(HASP_Tools.GetRegistry("HASP_IsLocal", "true"));
            if (HASP_IsLocal)
            {
                return true;
            }

            if (HASP_Users == null)
            {
                return false;
            }

            if (HASP_Users.Columns.Count == 0)
            {
                HASP_Users.Columns.Add("IP address", typeof(string));
            }
            if (HASP_Users.Rows.Count > 0)
            {
                // Existing rows are removed so repeated calls do not accumulate entries.
                HASP_Users.Clear();
            }

            string Answer = interactiveWithHASP(HASP_IPAddress, "OA3");
            // An empty reply means the connection failed, and ErrorDescription explains why.
            if (Answer == "")
            {
                return false;
            }
            string[] CardLines = Answer.Split('/');

            ActiveUsersCount = -1;
            if (CardLines.Length > 0)
            {
                string[] strCurLock = CardLines[0].ToString().Split(';');
                // The first part must contain a ";" followed by an integer, or this line throws.
                ActiveUsersCount = int.Parse(strCurLock[1]);
            }

            if (ActiveUsersCount > 0)
            {
                for (int i = 1; i < CardLines.Length - 1; i++)
                {
                    string[] strCurLock = CardLines[i].ToString().Split(';');
                    // Four ";"-separated fields become separate columns with the second parsed as
                    // a number; any other line is added whole with 0.
                    if (strCurLock.Length == 4)
                    {
                        HASP_Users.Rows.Add(strCurLock[0], int.Parse(strCurLock[1]), strCurLock[2], strCurLock[3]);
                    }
                    else
                    {
                        HASP_Users.Rows.Add(CardLines[i], 0);
                    }
                }
                if (ActiveUsersCount > CardLines.Length - 2)
                {
                    for (int i = 1; i < ActiveUsersCount - CardLines.Length - 1; i++)
                    {
                        HASP_Users.Rows.Add(("Not enough buffer."), 0);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Sends one command, with optional extra data, to the license server at the configured
        /// port and returns the raw reply. On connection failure it builds a message listing the
        /// likely causes, the port and any partial reply, and returns "". On success the reply is
        /// still returned even if AnswerAnaize flagged an error code, so callers must test
        /// ErrorDescription rather than the reply alone.
        /// </summary>
        private static string interactiveWithHASP(string HASP_IPAddress, string Coommand, string InfoForUpdate = null)
        {
            string Answer = "";
            // Clearing first means the error state after this call describes only this exchange.
            cleareErrorProps();

            if (PortNumber == 0) PortNumber = ReadParametersFile();

            TCP_Tools TCP = new TCP_Tools();
            if (!TCP.TCPClient(HASP_IPAddress, PortNumber, Coommand, ref Answer, InfoForUpdate))
            {
                HASP_Tools.ErrorDescription = TCP.ErrorString;
                if (TCP.ErrorString != "")
                {
                    HASP_Tools.ErrorDescription += "\r\n";
                }
                HASP_Tools.ErrorDescription +=
                    "<T>Can not connect to HASP License manager! Reason: " +
                    "1.Wrong IP address " +
                    "2.Firewall locked port</T> [" + PortNumber + "] " +
                    "<T>3.Service DorvotroHLM not started on HASP computer.</T>\r\n" +
                        Answer;
                HASP_Tools.ErrorNumber = 51108;
                Answer = "";
            }
            else
            {
                AnswerAnaize(Answer);
            }
            return Answer;
        }

        /// <summary>
        /// Maps a reply prefix, the text up to and including the first "/", to a user message;
        /// callers also pass codes such as "195/" directly to reuse the texts. A "/" at position 0,
        /// no "/", "1/" or an unknown prefix leaves the error fields as they are. Example: "112/"
        /// sets 51115, which the final block keeps; "199/" has no number, so it gets 51108.
        /// </summary>
        private static void AnswerAnaize(string Answer)
        {
            int i = Answer.IndexOf('/');
            string Start = "";
            if (i > 0)
            {
                Start = Answer.Substring(0, i + 1);
            }
            switch (Start)
            {
                case "1/":
                    break;
                case "N/":
                    HASP_Tools.ErrorDescription = "<T>No HASP driver detected.</T>" +
                                                  "\n <T>Please ask administrator to run on server</T> c:\\Program Files (x86)\\DorvotroHLMSetup\\hasp_reg.bat ";
                    HASP_Tools.ErrorNumber = 51108;
                    break;
                case "V/":
                    HASP_Tools.ErrorDescription = "<T>Old HASP driver detected.</T>" +
                                                  "\n <T>Please ask administrator to run on server first</T>: c:\\Program Files (x86)\\DorvotroHLMSetup\\hasp_unreg.bat" +
                                                  "\n<T>Than run</T>: c:\\Program Files (x86)\\DorvotroHLMSetup\\hasp_reg.bat ";
                    HASP_Tools.ErrorNumber = 51108;
                    break;
                case "0/":
                case "0//":
                    HASP_Tools.ErrorDescription = "<T>HASP not found.</T>";
                    break;
                case "103/":
                    HASP_Tools.ErrorDescription = "<T>Failed to get HaspFile object.</T>";
                    break;
                case "104/":
                    HASP_Tools.ErrorDescription = "<T>Failed to get HaspCollection object.</T>";
                    break;
                case "107/":
                    HASP_Tools.ErrorDescription = "<T>Failed to get Hasp ID</T>";
                    break;
                case "108/":
                    HASP_Tools.ErrorDescription = "<T>File is not for this HASP!</T>";
                    break;
                case "112/":
                    HASP_Tools.ErrorDescription = "<T>Reopen Dorvotro Accounting.</T>" + "\r\n" + "<T>Computer IP address is not in list of active users!</T>";
                    HASP_Tools.ErrorNumber = 51115;
                    break;
                case "195/":
                    HASP_Tools.ErrorDescription = "<T>System issue date is out of license date.</T>" +
                        "\r\n" + "<T>Can not use this version of system.</T>" +
                        "\r\n" + "<T>Upgrade license (contact to DORVOTRO) or install old version.</T>";
                    break;
                case "196/":
                    HASP_Tools.ErrorDescription = "<T>It is not a single user HASP.</T>" +
                                                  "\r\n" + "<T>Choose menu [Help]-[About Dorvotro Accounting].</T>" +
                                                  "\r\n" + "<T>Click button [Hasp Location].</T>" +
                                                  "\r\n" + "<T>Set HASP location as [Computer in network].</T>";
                    HASP_Tools.ErrorNumber = 51108;
                    break;
                case "197/":
                    HASP_Tools.ErrorDescription = "<T>It is a single user HASP.</T>";
                    break;
                case "198/":
                    HASP_Tools.ErrorDescription = "<T>It is not a Dorvotro Accounting HASP.</T>";
                    break;
                case "199/":
                    HASP_Tools.ErrorDescription = "<T>Number of licence is out of limit.</T>";
                    break;
                case "200/":
                    HASP_Tools.ErrorDescription = "<T>DorvotroHLM - Internal error.</T>";
                    break;
                default:
                    break;
            }
            // An error number already set by an earlier step is kept; only a zero number is filled
            // in.
            if (HASP_Tools.ErrorDescription != "")
            {
                if (HASP_Tools.ErrorNumber != 51115)
                {
                    if (HASP_Tools.ErrorNumber == 0) HASP_Tools.ErrorNumber = 51108;
                }
            }
        }

        /// <summary>
        /// Reads the license memo into the caller's variables without touching the static license
        /// fields; locally through the key, over the network through OA4. It returns false when any
        /// step fails, and ErrorDescription then holds the reason.
        /// </summary>
        public static bool GetHASP_MEMO(bool HASP_IsLocal, string HASP_IPAddress, ref DateTime ResultDateTime, ref int HASPUsersLimit, ref LicenseCurrencyTypeENUM LicenseType, ref int Manufacturing, ref int Programming, ref int ManagerialAccounting, ref int CreateTablesAndViews)
        {
            string Answer = "";

            LicenseType = LicenseCurrencyTypeENUM.LicenseTypeENUM_SingleCurrency;

            if (HASP_IsLocal)
            {
                if (!HASPLogin())
                {
                    return false;
                }

                string pMemoReadBuffer = "";
                if (!ReadHASPMEMO(ref pMemoReadBuffer))
                {
                    return false;
                }
                if (!SetPropertiesFormMEMO(pMemoReadBuffer, ref ResultDateTime, ref HASPUsersLimit, ref LicenseType, ref Manufacturing, ref Programming, ref ManagerialAccounting, ref CreateTablesAndViews))
                {
                    return false;
                }
            }
            else
            {
                Answer = interactiveWithHASP(HASP_IPAddress, "OA4");
                if (Answer != "")
                {
                    // The first two characters are dropped, which on success is the "1/" prefix;
                    // the prefix is not checked here.
                    if (!SetPropertiesFormMEMO(Answer.Substring(2), ref ResultDateTime, ref HASPUsersLimit, ref LicenseType, ref Manufacturing, ref Programming, ref ManagerialAccounting, ref CreateTablesAndViews))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the license to a file. Locally the 16-character memo plus the key id is encrypted
        /// with the key and written, so only the same key can read it back; over the network the
        /// OA7 reply carries the bytes already prepared by the server.
        /// </summary>
        public static bool SaveHASPLicenseToFile(string PathFile)
        {
            cleareErrorProps();
            string pHASP_IPAddress = "";
            bool pHASP_IsLocal;

            pHASP_IPAddress = HASP_Tools.GetRegistry("HASP_IP_Address");
            pHASP_IsLocal = HASP_Tools.GetBooleanValue(HASP_Tools.GetRegistry("HASP_IsLocal", "true"));


            string MemoReadBuffer = "";
            string Answer = "";
            DateTime ResultDateTime = DateTime.MinValue;

            if (pHASP_IsLocal)
            {
                if (!HASPLogin())
                {
                    return false;
                }

                if (!ReadHASPMEMO(ref MemoReadBuffer))
                {
                    return false;
                }

                string HASPID = GETHASPID();
                if (HASPID == "")
                    return false;

                // The key id appended after the memo lets ReadHASPLicenseFromFile refuse a file
                // made for a different key.
                MemoReadBuffer = MemoReadBuffer + HASPID;

                HaspFile myFile = hasp.GetFile(HaspFileId.ReadWrite);

                data1 = ASCIIEncoding.ASCII.GetBytes(MemoReadBuffer);
                status = hasp.Encrypt(data1);
                if (status != HaspStatus.StatusOk)
                {
                    HASP_Tools.ErrorDescription = "Failed to Encrypt data";
                    HASP_Tools.ErrorNumber = 51108;
                    return false;
                }
            }
            else
            {
                MemoReadBuffer = interactiveWithHASP(pHASP_IPAddress, "OA7");
                if (HASP_Tools.ErrorDescription != "")
                {
                    return false;
                }

                // After the first three characters the reply is a list of decimal bytes separated
                // by spaces; "12 200 7" becomes the bytes 12, 200 and 7, and each token must be a
                // number from 0 to 255.
                string Body = MemoReadBuffer.Substring(3);
                string[] Numbs = Body.Split(' ');
                data1 = new byte[Numbs.Length];
                for (int i = 0; i < Numbs.Length; i++)
                {
                    data1[i] = byte.Parse(Numbs[i]);
                }
            }

            try
            {
                // File.Delete does not throw when the file is missing, and WriteAllBytes replaces
                // any content that remains.
                System.IO.File.Delete(PathFile);
                System.IO.File.WriteAllBytes(PathFile, data1);
            }
            catch (Exception e)
            {
                HASP_Tools.ErrorDescription = "Failed to write." + e.Message.ToString();
                HASP_Tools.ErrorNumber = 51108;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks the HASP runtime for key information as XML and returns the text of the first "hasp
        /// id" attribute. The offset 9 skips the characters of `hasp id="`, so `&lt;hasp id="N"`
        /// yields N. On failure it sets the error fields and returns "".
        /// </summary>
        private static string GETHASPID()
        {
            string hid = "";
            // This local scope has no license manager restriction and hides the class field of the
            // same name.
            string scope = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><haspscope/>";
            string format = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
              "<haspformat root=\"hasp_info\">" +
              "    <hasp>" +
              "        <attribute name=\"id\" />" +
              "        <attribute name=\"type\" />" +
              "        <feature>" +
              "            <attribute name=\"id\" />" +
              "        </feature>" +
              "    </hasp>" +
              "</haspformat>";
            string info = null;

            status = Hasp.GetInfo(scope, format, vendorCode, out info);
            if (status != HaspStatus.StatusOk)
            {
                HASP_Tools.ErrorDescription = "Failed to get GETHASPID";
                HASP_Tools.ErrorNumber = 51108;
                return "";
            }
            int posStart = info.IndexOf("hasp id=");
            int posEnd = info.IndexOf("\"", posStart + 9);
            hid = info.Substring(posStart + 9, posEnd - posStart - 9);

            return hid;
        }

        /// <summary>
        /// Resets all three error fields; several public entry points call it first so that stale
        /// errors from earlier calls do not leak into their result.
        /// </summary>
        private static void cleareErrorProps()
        {
            ErrorNumber = 0;
            ErrorDescription = "";
            ErrorCommand = "";
        }

        /// <summary>
        /// Loads a license file made by SaveHASPLicenseToFile. Locally it decrypts the file, parses
        /// its first 16 characters into the static license fields, checks that the rest equals the
        /// current key id, and then writes the memo back to the key encrypted; over the network it
        /// sends the bytes to the server with OA8.
        /// </summary>
        public static bool ReadHASPLicenseFromFile(string PathFile)
        {
            cleareErrorProps();

            string pHASP_IPAddress = "";
            bool pHASP_IsLocal;

            pHASP_IPAddress = HASP_Tools.GetRegistry("HASP_IP_Address");
            pHASP_IsLocal = HASP_Tools.GetBooleanValue(HASP_Tools.GetRegistry("HASP_IsLocal", "true"));

            string Answer = "";
            DateTime ResultDateTime = DateTime.MinValue;

            byte[] data1;
            int i;
            int l;

            // reading the file
            data1 = new byte[1];
            try
            {
                data1 = System.IO.File.ReadAllBytes(PathFile);
            }
            catch (Exception e)
            {
                // A read failure is only shown to the user; the method then continues with the
                // one-byte placeholder array.
                MessageBox.Show(e.Message.ToString());
            }

            if (pHASP_IsLocal)
            {
                if (HASPLogin())
                {
                    status = hasp.Decrypt(data1); //decriptarea byte array
                    if (status != HaspStatus.StatusOk)
                    {
                        HASP_Tools.ErrorDescription = "Failed to Decrypt data";
                        HASP_Tools.ErrorNumber = 51108;
                        return false;
                    }
                    MemoReadBuffer = ASCIIEncoding.ASCII.GetString(data1);

                    // The static license fields are overwritten from the file before the key id is
                    // compared, so they hold the file's values even when the id then does not
                    // match.
                    if (SetPropertiesFormMEMO(MemoReadBuffer.Substring(0, 16), ref _HASPDate, ref _HASPUsersLimit, ref _LicenseType, ref _Manufacturing, ref _Programming, ref _ManagerialAccounting, ref _CreateTablesAndViews))
                    {
                        string OriginalHASPId = "";
                        OriginalHASPId = MemoReadBuffer.Substring(16);
                        if (OriginalHASPId != GETHASPID())
                        {
                            AnswerAnaize("108/");
                            return false;
                        }

                        HaspFile myFile = hasp.GetFile(HaspFileId.ReadWrite);
                        byte[] data = new byte[16];
                        // Only the first 16 decrypted bytes, the memo without the key id, are
                        // re-encrypted for the key file, matching the 16-byte read in
                        // ReadHASPMEMO.
                        for (i = 0; i < 16; i++)
                        {
                            data[i] = data1[i];
                        }
                        status = hasp.Encrypt(data);
                        status = myFile.Write(data, 0, data.Length);

                        if (status != HaspStatus.StatusOk)
                        {
                            HASP_Tools.ErrorDescription = "Failed to Encrypt data in write process.";
                            HASP_Tools.ErrorNumber = 51108;
                            return false;
                        }

                        status = myFile.Write(data, 0, data.Length);

                        if (status != HaspStatus.StatusOk)
                        {
                            HASP_Tools.ErrorDescription = "Failed Write to HASP";
                            HASP_Tools.ErrorNumber = 51108;
                            return false;
                        }
                    }
                }
            }
            else
            {
                string Body = "";
                // Builds the same space-separated decimal form that the server sends for OA7, with
                // a leading space before the first byte.
                for (l = 0; l < data1.Length; l++)
                {
                    Body = Body + " " + data1[l].ToString();
                }
                Answer = interactiveWithHASP(pHASP_IPAddress, "OA8", Body);
                if (HASP_Tools.ErrorDescription != "")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the TCP port for the license server from the parameters file in the user's temp
        /// folder. A missing file is created with defaults and 1961 is returned. Otherwise the
        /// first three lines are read as port, client address flag and keep-alive interval, each
        /// taken after the first ":", and only the port is returned.
        /// </summary>
        private static int ReadParametersFile()
        {
            int localPort = 1961;
            int KeepAliveInterval = 10;
            string fullFilePath = System.IO.Path.GetTempPath();
            StreamReader f;
            if (!System.IO.File.Exists(fullFilePath + "DorvotroHLM.txt"))
            {
                System.IO.StreamWriter file = new System.IO.StreamWriter(fullFilePath + "DorvotroHLM.txt", true, System.Text.Encoding.ASCII);
                file.WriteLine("Port(TCP):" + localPort.ToString());
                file.WriteLine("OmitClientAddress:");
                file.WriteLine("KeepAliveInterval(milliseconds):" + KeepAliveInterval.ToString());
                file.Close();
                return localPort;
            }

            int i = 0;
            string str, localPortStr="", OmitClientAddressStr="", KeepAliveIntervalStr="";
            f = new System.IO.StreamReader(fullFilePath + "DorvotroHLM.txt");
            while ((str = f.ReadLine()) != null)
            {
                if (i == 0)
                {
                    // A line with no ":" gives IndexOf -1, so Substring(0) takes the whole line,
                    // the parse below fails and the default 1961 stays; "Port(TCP):2000" gives
                    // 2000.
                    localPortStr = str.Substring(str.IndexOf(":") + 1);
                }
                if (i == 1)
                {
                    OmitClientAddressStr = str.Substring(str.IndexOf(":") + 1);
                }
                if (i == 2)
                {
                    KeepAliveIntervalStr = str.Substring(str.IndexOf(":") + 1);
                }
                i++;
            }
            f.Close();
            try
            {
                if (OmitClientAddressStr != "")
                {
                    bool.Parse(OmitClientAddressStr);
                }
            }
            catch
            {

            }
            try
            {
                if (localPortStr != "")
                {
                    localPort = int.Parse(localPortStr);
                }
            }
            catch
            {

            }

            try
            {
                if (KeepAliveIntervalStr != "")
                {
                    KeepAliveInterval = int.Parse(KeepAliveIntervalStr);
                }
            }
            catch
            {

            }
            return localPort;

        }

        /// <summary>
        /// Writes a registry string value and silently ignores failures. With no KeyName it writes
        /// under the fixed application key in HKEY_CURRENT_USER; with only KeyName it writes under
        /// that root plus the application key name; with both it writes under KeyName plus VarName.
        /// </summary>
        private static void SetRegistry(string ValueName, string Value, string KeyName = "", string VarName = "")
        {
            try
            {
                if (KeyName == "")
                {
                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\DorvotroAccounting", ValueName, Value);
                }
                else
                {
                    if (VarName == "")
                    {
                        Microsoft.Win32.Registry.SetValue(KeyName + "\\" + "DorvotroAccounting", ValueName, Value);
                    }
                    else
                    {
                        Microsoft.Win32.Registry.SetValue(KeyName + "\\" + VarName, ValueName, Value);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads a registry string using the same path rules as SetRegistry. A missing, empty or
        /// non-string value, or any read failure, returns DefaultValue, and with CreateIfNotExists
        /// that default is also written back. Example: GetRegistry("HASP_IsLocal", "true") returns
        /// "true" when the value is absent.
        /// </summary>
        private static string GetRegistry(string ValueName, string DefaultValue = "", bool CreateIfNotExists = false, string KeyName = "", string VarName = "")
        {
            string Value = "";
            try
            {
                if (KeyName == "")
                {
                    // The cast throws for a non-string value such as a DWORD; the catch below
                    // turns that into the default.
                    Value = (string)Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\DorvotroAccounting", ValueName, null);
                }
                else
                {
                    if (VarName == "")
                    {
                        Value = (string)Microsoft.Win32.Registry.GetValue(KeyName + "\\" + "DorvotroAccounting", ValueName, null);
                    }
                    else
                    {
                        Value = (string)Microsoft.Win32.Registry.GetValue(KeyName + "\\" + VarName, ValueName, null);
                    }

                }
            }
            catch
            {
            }
            if (string.IsNullOrEmpty(Value))
            {
                Value = DefaultValue;
                if (CreateIfNotExists)
                {
                    try
                    {
                        if (KeyName == "")
                        {
                            Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\DorvotroAccounting", ValueName, DefaultValue);
                        }
                        else
                        {
                            if (VarName == "")
                            {
                                Microsoft.Win32.Registry.SetValue(KeyName + "\\" + "DorvotroAccounting", ValueName, DefaultValue);
                            }
                            else
                            {
                                Microsoft.Win32.Registry.SetValue(KeyName + "\\" + VarName, ValueName, DefaultValue);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return Value;
        }

        /// <summary>
        /// Empty or null text counts as false; anything else goes to bool.Parse, which accepts
        /// "true" or "false" in any case and throws otherwise.
        /// </summary>
        private static bool GetBooleanValue(string SourceValue)
        {
            if (string.IsNullOrEmpty(SourceValue))
            {
                return false;
            }
            return bool.Parse(SourceValue);
        }

        /// <summary>
        /// Parses an integer and returns 0 for empty or invalid text. It clears ErrorDescription on
        /// every call, so calling it wipes any earlier error message.
        /// </summary>
        private static int GetIntValue(string SourceValue)
        {
            HASP_Tools.ErrorDescription = "";
            try
            {
                if (string.IsNullOrEmpty(SourceValue))
                {
                    return 0;
                }
                return int.Parse(SourceValue);
            }
            catch (Exception e)
            {
                HASP_Tools.ErrorDescription = e.Message;
            }
            return 0;
        }

        /// <summary>
        /// Turns null into "" and also clears ErrorDescription on every call.
        /// </summary>
        private static string GetStringValue(string SourceValue = "")
        {
            HASP_Tools.ErrorDescription = "";
            try
            {
                if (string.IsNullOrEmpty(SourceValue))
                {
                    return "";
                }
                return SourceValue;

            }
            catch (Exception e)
            {
                HASP_Tools.ErrorDescription = e.Message;
            }
            return "";
        }


        /// <summary>
        /// Opens an OA.txt file and compares its first line with this Windows user. On a match it
        /// returns true, keeping the reader open in SheardFileStream when LockFile is set so the
        /// file stays held. On a mismatch it closes the file and returns false with no error set,
        /// leaving the other user's name in PrerWinUser; an exception sets the single-user error
        /// fields.
        /// </summary>
        private static bool ReadSheardFile(string PathAndFile, string WinUser, bool LockFile, ref string PrerWinUser)
        {
            try
            {
                HASP_Tools.SheardFileStream = new System.IO.StreamReader(PathAndFile);
                PrerWinUser = HASP_Tools.SheardFileStream.ReadLine();
                if (PrerWinUser == WinUser)
                {
                    if (!LockFile)
                    {
                        HASP_Tools.SheardFileStream.Close();
                    }
                    return true;
                }
            }
            catch (System.IO.IOException e)
            {
                HASP_Tools.ErrorNumber = 51108;
                HASP_Tools.ErrorDescription = OneUserErrorDescription;
                // The file path is removed from the system message so that only the reason remains
                // in ErrorCommand.
                HASP_Tools.ErrorCommand = e.Message.Replace(PathAndFile, "");
            }
            catch (Exception e)
            {
                HASP_Tools.ErrorNumber = 51108;
                HASP_Tools.ErrorDescription = OneUserErrorDescription;
                HASP_Tools.ErrorCommand = e.Message.Replace(PathAndFile, "");
            }
            if (HASP_Tools.SheardFileStream != null)
            {
                HASP_Tools.SheardFileStream.Close();
            }
            return false;
        }

        /// <summary>
        /// Appends this user's name as a line to OA.txt, creating the file if needed; callers
        /// delete the old file first, so the name ends up on the first line that ReadSheardFile
        /// compares.
        /// </summary>
        private static bool WriteSheardFile(string PathAndFile, string WinUser)
        {
            try
            {
                System.IO.StreamWriter file = new System.IO.StreamWriter(PathAndFile, true, System.Text.Encoding.ASCII);
                file.WriteLine(WinUser);
                file.Close();
            }
            catch (System.IO.IOException e)
            {
                HASP_Tools.ErrorNumber = 51108;
                HASP_Tools.ErrorDescription = OneUserErrorDescription;
                HASP_Tools.ErrorCommand = e.Message.Replace(PathAndFile, "");
                return false;
            }
            catch (Exception e)
            {
                HASP_Tools.ErrorNumber = 51108;
                HASP_Tools.ErrorDescription = OneUserErrorDescription;
                HASP_Tools.ErrorCommand = e.Message.Replace(PathAndFile, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes an OA.txt file; the delete fails while another process holds it open, and the
        /// error then names the other Windows user read from it.
        /// </summary>
        private static bool DeleteSheardFile(string PathAndFile, string PrevWinUser)
        {
            try
            {
                System.IO.File.Delete(PathAndFile);
            }
            catch (System.IO.IOException e)
            {
                HASP_Tools.ErrorNumber = 51108;
                HASP_Tools.ErrorDescription = OneUserErrorDescription + "\n" + "<T>Other Windows user</T>" + " [" + PrevWinUser + "]";
                HASP_Tools.ErrorCommand = e.Message.Replace(PathAndFile, "");
                return false;
            }
            catch (Exception e)
            {
                HASP_Tools.ErrorNumber = 51108;
                HASP_Tools.ErrorDescription = OneUserErrorDescription + "\n" + "<T>Other Windows user</T>" + " [" + PrevWinUser + "]";
                HASP_Tools.ErrorCommand = e.Message.Replace(PathAndFile, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Single-user guard for local keys. The registry holds a "|"-separated list of install
        /// folders; in every other listed folder an OA.txt owned by a different user is deleted,
        /// and the launch is refused when that deletion fails because the other session still holds
        /// it. In this folder OA.txt is claimed for the current user and kept open, and the folder
        /// is added to the list when it was missing.
        /// </summary>
        private static bool CheckWindowsOtherUser()
        {
            string WinUser = System.Environment.UserName;
            string PrerWinUser = "";

            string AppPath = System.Windows.Forms.Application.StartupPath;
            string PathAndFile = AppPath + "\\OA.txt";

            string RegVal = "";

            // The list is stored with every character shifted by two; EasyDecript reverses that
            // before splitting.
            RegVal = EasyDecript(HASP_Tools.GetRegistry("LL", "", false, "HKEY_LOCAL_MACHINE\\" + "SOFTWARE", "OA"));
            string[] RegValStar = RegVal.Split('|');

            bool isFoundAppPath = false;
            for (int i = 0; i < RegValStar.Length; i++)
            {
                string AppPathPart = RegValStar[i];
                string PathAndFilePart = AppPathPart + "\\OA.txt";
                if (AppPath.ToUpper() != AppPathPart.ToUpper())
                {
                    if (System.IO.File.Exists(PathAndFilePart))
                    {
                        if (!HASP_Tools.ReadSheardFile(PathAndFilePart, WinUser, false, ref PrerWinUser))
                        {
                            if (!HASP_Tools.DeleteSheardFile(PathAndFilePart, PrerWinUser))
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    isFoundAppPath = true;
                }
            }

            if (System.IO.File.Exists(PathAndFile))
            {
                // The file already belongs to this user, so it is kept locked and the launch
                // proceeds.
                if (HASP_Tools.ReadSheardFile(PathAndFile, WinUser, true, ref PrerWinUser))
                {
                    if (!isFoundAppPath)
                    {
                        HASP_Tools.SetRegistry("LL", EasyEncript((RegVal == "" ? RegVal : RegVal + "|") + AppPath), "HKEY_LOCAL_MACHINE\\" + "SOFTWARE", "OA");
                    }
                    return true;
                }
                else
                {
                    // The file names another user; deleting it succeeds only when that user's
                    // session no longer holds it, and then this user's name is written.
                    if (!HASP_Tools.DeleteSheardFile(PathAndFile, PrerWinUser))
                    {
                        return false;
                    }
                    if (!HASP_Tools.WriteSheardFile(PathAndFile, WinUser))
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (!HASP_Tools.WriteSheardFile(PathAndFile, WinUser))
                {
                    return false;
                }
            }

            // Reopens the newly written file with the lock kept, which holds it for the rest of
            // the session.
            if (!HASP_Tools.ReadSheardFile(PathAndFile, WinUser, true, ref PrerWinUser))
            {
                return false;
            }
            if (!isFoundAppPath)
            {
                // Example: a stored list "A" and this folder "B" become "A|B" before encoding, so
                // other installs check this folder on their next launch.
                HASP_Tools.SetRegistry("LL", EasyEncript((RegVal == "" ? RegVal : RegVal + "|") + AppPath), "HKEY_LOCAL_MACHINE\\" + "SOFTWARE", "OA");
            }

            return true;
        }

        /// <summary>
        /// Shifts every character code up by two, so "A|B" becomes "C~D"; EasyDecript shifts them
        /// back down.
        /// </summary>
        private static string EasyEncript(string sourcestr)
        {
            string s = "";
            for (int i = 0; i < sourcestr.Length; i++)
            {
                int j = Convert.ToInt32(sourcestr[i]);
                char q = Convert.ToChar(j + 2);
                s = s + q;
            }
            return s;
        }

        /// <summary>
        /// Reverses EasyEncript; a character with a code below 2 makes Convert.ToChar throw.
        /// </summary>
        private static string EasyDecript(string sourcestr)
        {
            string s = "";
            for (int i = 0; i < sourcestr.Length; i++)
            {
                int j = Convert.ToInt32(sourcestr[i]);
                char q = Convert.ToChar(j - 2);
                s = s + q;
            }
            return s;
        }

    }
}
