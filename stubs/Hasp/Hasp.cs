// Plain stand-in for the HASP dongle API (Aladdin.HASP) and the licence manager API
// (SafeNet.Sentinel.AdminApi), with only the members HASP_Tools calls.
// No dongle is ever present: every Login and every dongle call returns HaspNotFound,
// and the licence manager refuses every request. Nothing here lets a licence check pass.
using System;

namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk = 0,
        HaspNotFound = 7,
        AlreadyLoggedIn = 1000
    }

    public enum HaspFileId
    {
        Main = 0,
        ReadWrite = 0xfff4
    }

    public class HaspFeature
    {
        private readonly int feature;
        private HaspFeature(int feature) { this.feature = feature; }
        public static HaspFeature Default { get { return new HaspFeature(0); } }
    }

    public class HaspFile
    {
        public HaspStatus Read(byte[] buffer, int offset, int count) { return HaspStatus.HaspNotFound; }
        public HaspStatus Write(byte[] buffer, int offset, int count) { return HaspStatus.HaspNotFound; }
    }

    public class Hasp
    {
        public const string SessionInfo = "<haspformat format=\"sessioninfo\"/>";

        public Hasp(HaspFeature feature) { }

        public HaspStatus Login(string vendorCode, string scope) { return HaspStatus.HaspNotFound; }
        public HaspStatus GetSessionInfo(string format, out string info) { info = null; return HaspStatus.HaspNotFound; }
        public static HaspStatus GetInfo(string scope, string format, string vendorCode, out string info) { info = null; return HaspStatus.HaspNotFound; }
        public HaspFile GetFile(HaspFileId fileId) { return new HaspFile(); }
        public HaspStatus Encrypt(byte[] data) { return HaspStatus.HaspNotFound; }
        public HaspStatus Decrypt(byte[] data) { return HaspStatus.HaspNotFound; }
    }
}

namespace SafeNet.Sentinel
{
    public enum AdminStatus
    {
        StatusOk = 0,
        CannotConnect = 8001
    }

    public class AdminApi
    {
        public AdminApi(string host, int port) { }

        public AdminStatus connect() { return AdminStatus.CannotConnect; }

        public AdminStatus adminGet(string scope, string format, ref string result) { result = ""; return AdminStatus.CannotConnect; }
    }
}
