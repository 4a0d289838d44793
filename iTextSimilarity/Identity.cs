/*
 * Gives this installation a lasting device identity and licence data, and talks to the
 * registration service. LoadOrCreate reads an AES-encrypted id file from DataDir holding a random
 * 16-byte device id, a mask of the machine's MAC addresses and an optional serial number. If that
 * file is missing or the MAC check fails, it makes a new id and mask and calls Save. CreateTime
 * and ValidDate come from a plain key=value ini file that SaveIni rewrites. NetworkInstall changes
 * SerialNum and the dates only in memory, so Save and SaveIni must follow it to keep them, and
 * every failure leaves its message in LastError.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Security;
using System.Net.NetworkInformation;
using System.Threading;
using System.IO;
using System.Web;
using System.Web.Script.Serialization;
using System.Collections.Specialized;

namespace iTextSimilarity
{
    /// <summary>
    /// The constructor must run before any file method, because it fills in and creates the DataDir
    /// that every path is combined with.
    /// </summary>
    public class Identity
    {
        /// <summary>
        /// Its ASCII bytes serve as both AES key and IV in Save and LoadOrCreate, so an id file can
        /// only be read back with this same value.
        /// </summary>
        private static readonly string m_keyIV = "PLACEHOLDER_KEY!";
        /// <summary>
        /// Both names are combined with DataDir; the id file is encrypted binary, the ini file is
        /// ASCII text.
        /// </summary>
        public static readonly string IdFileName = "iTextSimilarity.dll.id";
        public static readonly string IniFileName = "iTextSimilarity.dll.ini";

        public static readonly string BaseUrl = "https://www.tools-service.example/tools/";

        /// <summary>
        /// Raw GUID bytes behind DeviceID; null until CreateDeviceID or a successful load sets it,
        /// and Save copies from it.
        /// </summary>
        private byte[] m_deviceID;
        private bool m_internetAvailable;

        public string DataDir { get { return m_dataDir; } }

        public string LastError { get { return m_lastError; } }

        public bool InternetIsAvailable { get { return m_internetAvailable; } }

        public string DeviceID = string.Empty;
        /// <summary>
        /// Bitwise OR of the first six bytes of every counted MAC address; it is stored as bytes 16
        /// to 21 of the id file.
        /// </summary>
        public byte[] MacMask = new byte[6];
        /// <summary>
        /// ASCII serial number stored from byte 22 of the id file; empty until a load finds one or
        /// NetworkInstall succeeds.
        /// </summary>
        public string SerialNum = string.Empty;
        public string CreateTime = string.Empty;
        public string ValidDate = string.Empty;

        private string m_dataDir = string.Empty;
        private string m_lastError = string.Empty;

        public Identity()
        {
            // Data folder
            string appDataDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            // Data live in a fixed subfolder of the user's local application data folder, which is
            // created on first use.
            m_dataDir = string.Format("{0}\\HonestWork", appDataDir);

            if(!Directory.Exists(m_dataDir)) {
                Directory.CreateDirectory(m_dataDir);
            }

            // SSL certificate validation
            if(BaseUrl.StartsWith("https://")) {
                // ServerCertificateValidationCallback is static, so this instance's callback then
                // governs every HTTPS request the process makes.
                ServicePointManager.ServerCertificateValidationCallback = AcceptAllCert;
            }
        }
        
        /// <summary>
        /// A GUID is 16 bytes, which Base64 writes as 24 characters ending in "=="; dropping the
        /// last two leaves 22, and swapping '+' and '/' for '-' and '_' keeps the id free of
        /// URL-reserved characters.
        /// </summary>
        private void CreateDeviceID()
        {
            Guid guid = Guid.NewGuid();
            m_deviceID = guid.ToByteArray();
            string id = Convert.ToBase64String(m_deviceID);
            DeviceID = id.Substring(0, id.Length - 2);
            DeviceID = DeviceID.Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Rebuilds MacMask from zero, OR-ing in the MAC of every interface except loopback and
        /// unknown ones, whether up or down; longer addresses add only their first six bytes.
        /// Example: 00-11-22-33-44-55 and 02-10-20-30-40-50 give 02-11-22-33-44-55.
        /// </summary>
        private void CreateBitMask(NetworkInterface[] nics)
        {
            // Assign
            MacMask = new byte[6];

            // Append all
            foreach(NetworkInterface nic in nics) {
                if(  nic.NetworkInterfaceType == NetworkInterfaceType.Loopback
                  || nic.NetworkInterfaceType == NetworkInterfaceType.Unknown) {
                    continue;
                }
                var mac = nic.GetPhysicalAddress().GetAddressBytes();
                int len = mac.Length;

                if(len > MacMask.Length) {
                    len = MacMask.Length;
                }
                for(int i = 0; i < len; ++i) {
                    MacMask[i] |= mac[i];
                }
            }
        }

        /// <summary>
        /// Passes when at least one counted interface has a six-byte MAC whose every set bit is
        /// also set in MacMask, that is, a MAC that could have been OR-ed into it. With a mask byte
        /// of 0x0F, 0x05 passes and 0x15 fails. Addresses of any other length are skipped, so a
        /// machine without a six-byte MAC never passes.
        /// </summary>
        private bool IsVerified(NetworkInterface[] nics)
        {
            // Compare
            foreach(NetworkInterface nic in nics) {
                if(  nic.NetworkInterfaceType == NetworkInterfaceType.Loopback
                  || nic.NetworkInterfaceType == NetworkInterfaceType.Unknown) {
                    continue;
                }
                var mac = nic.GetPhysicalAddress().GetAddressBytes();

                if(mac.Length != MacMask.Length) {
                    continue;
                }

                // Counts matching bytes up to the first failing one; only a full count of six
                // verifies this interface.
                int equalCount = 0;
                for(int i = 0; i < mac.Length; ++i) {
                    if((mac[i] & MacMask[i]) != mac[i]) {
                        break;
                    }
                    equalCount += 1;
                }

                if(equalCount == MacMask.Length) {
                    return true;
                }
            }

            // Fail
            return false;
        }

        /// <summary>
        /// Judges from interface state alone and sends no request: true as soon as an interface
        /// that is neither loopback nor unknown is up and supports IPv4 or IPv6. Failing to list
        /// interfaces counts as unavailable, with the message kept in LastError.
        /// </summary>
        public void CheckInternetAvailablity()
        {
            // Internet connection
            NetworkInterface[] nics = new NetworkInterface[0];
            try {
                nics = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch(Exception e) {
                m_lastError = e.Message;
                m_internetAvailable = false;
                return;
            }

            foreach(NetworkInterface nic in nics) {
                if(  nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
                  && nic.NetworkInterfaceType != NetworkInterfaceType.Unknown
                  && nic.OperationalStatus == OperationalStatus.Up) {
                    if(nic.Supports(NetworkInterfaceComponent.IPv4)) {
                        m_internetAvailable = true;
                        return;
                    } else if(nic.Supports(NetworkInterfaceComponent.IPv6)) {
                        m_internetAvailable = true;
                        return;
                    }
                }
            }

            // Unavailable
            m_lastError = "No internet interface is available!";
            m_internetAvailable = false;
        }

        public bool LoadOrCreate()
        {
            // Internet connection
            NetworkInterface[] nics = new NetworkInterface[0];
            // Interfaces are listed first because both the MAC check and a fresh mask need them;
            // if listing throws, nothing is loaded or created.
            try {
                nics = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch(Exception e) {
                m_lastError = e.Message;
                return false;
            }

            // Same test as CheckInternetAvailablity, but here it only ever sets the flag to true,
            // and loading goes on either way.
            foreach(NetworkInterface nic in nics) {
                if(nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
                  && nic.NetworkInterfaceType != NetworkInterfaceType.Unknown
                  && nic.OperationalStatus == OperationalStatus.Up) {
                    if(nic.Supports(NetworkInterfaceComponent.IPv4)) {
                        m_internetAvailable = true;
                        break;
                    }
                    else if(nic.Supports(NetworkInterfaceComponent.IPv6)) {
                        m_internetAvailable = true;
                        break;
                    }
                }
            }

            // Read
            byte[] buf = new byte[4096];
            int bytes = 0;
            string idPath = Path.Combine(m_dataDir, IdFileName);
            // First run: a new id and mask are written at once, and the ini file is not read.
            if(!File.Exists(idPath)) {
                CreateDeviceID();
                CreateBitMask(nics);
                return Save();
            } else {
                // Same key and IV as Save; a file that fails to decrypt throws inside the try, so
                // the message lands in LastError and bytes stays 0.
                byte[] keyIV = System.Text.Encoding.ASCII.GetBytes(m_keyIV);
                var aes = System.Security.Cryptography.Aes.Create();
                aes.Key = keyIV;
                aes.IV = keyIV;

                FileStream fileStream = null;
                System.Security.Cryptography.CryptoStream cryptoStream = null;
                try {
                    fileStream = new FileStream(idPath, FileMode.Open);
                    cryptoStream = new System.Security.Cryptography.CryptoStream(fileStream, aes.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Read);
                    // A single Read of up to 4096 bytes; the decrypted layout is 16 id bytes, 6
                    // mask bytes, then the serial.
                    bytes = cryptoStream.Read(buf, 0, buf.Length);
                }
                catch(Exception e) {
                    m_lastError = e.Message;
                    bytes = 0;
                }
                finally {
                    if(cryptoStream != null) {
                        cryptoStream.Close();
                    }
                    if(fileStream != null) {
                        fileStream.Close();
                    }
                }
            }

            // Check
            if(bytes == 0) {
                return false;
            }

            // Deserialize
            m_deviceID = new byte[16];
            Buffer.BlockCopy(buf, 0, m_deviceID, 0, 16);
            Buffer.BlockCopy(buf, 16, MacMask, 0, 6);

            string id = Convert.ToBase64String(m_deviceID);
            DeviceID = id.Substring(0, id.Length - 2);
            DeviceID = DeviceID.Replace('+', '-').Replace('/', '_');

            // Anything past byte 22 is the serial; exactly 22 bytes means none was stored.
            if(bytes > 22) {
                byte[] serial = new byte[bytes - 22];
                Buffer.BlockCopy(buf, 22, serial, 0, bytes - 22);
                SerialNum = System.Text.Encoding.ASCII.GetString(serial);
            }

            // On a machine whose MACs don't fit the stored mask, the loaded serial is dropped and
            // a new id and mask overwrite the file, so registration must be done again.
            if(!IsVerified(nics)) {
                SerialNum = string.Empty;
                CreateDeviceID();
                CreateBitMask(nics);
                return Save();
            }

            // Read ini
            string iniPath = Path.Combine(m_dataDir, IniFileName);
            // A missing ini file is not an error; CreateTime and ValidDate keep whatever they held
            // before.
            if(!File.Exists(iniPath)) {
                return true;
            }

            char[] Separators = { '=' };
            string line = string.Empty;
            int lineCount = 0;
            try {
                StreamReader sR = new StreamReader(iniPath);
                while((line = sR.ReadLine()) != null) {
                    lineCount += 1;
                    // Only lines with exactly one '=' are used, so a value containing '=' is
                    // skipped; unknown keys are ignored, and a repeated key keeps its last value.
                    string[] strs = line.Split(Separators);
                    if(strs.Length == 2) {
                        if(strs[0].Equals("create_time")) {
                            CreateTime = string.Copy(strs[1]);
                        } else if(strs[0].Equals("valid_date")) {
                            ValidDate = string.Copy(strs[1]);
                        }
                    }
                }
                sR.Close();
            }
            catch(Exception e) {
                // An unreadable ini file still counts as a successful load, with the message left
                // in LastError.
                m_lastError = e.Message;
                return true;
            }

            return true;
        }

        /// <summary>
        /// Packs the layout LoadOrCreate reads and overwrites the id file; m_deviceID must be set
        /// first. Example: a 10-character serial gives 22 + 10 = 32 plaintext bytes.
        /// </summary>
        public bool Save()
        {
            // Serialize
            byte[] buf = new byte[4096];
            int bytes = 22;
            Buffer.BlockCopy(m_deviceID, 0, buf, 0, 16);
            Buffer.BlockCopy(MacMask, 0, buf, 16, 6);

            // A blank or whitespace-only serial is left out, so the file then holds just the 22
            // header bytes.
            if(!string.IsNullOrWhiteSpace(SerialNum)) {
                byte[] serial = System.Text.Encoding.ASCII.GetBytes(SerialNum);
                Buffer.BlockCopy(serial, 0, buf, 22, serial.Length);
                bytes += serial.Length;
            }

            // Write
            byte[] keyIV = System.Text.Encoding.ASCII.GetBytes(m_keyIV);
            var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = keyIV;
            aes.IV = keyIV;

            FileStream fileStream = null;
            System.Security.Cryptography.CryptoStream cryptoStream = null;
            string idPath = Path.Combine(m_dataDir, IdFileName);
            bool ret = true;
            try {
                fileStream = new FileStream(idPath, FileMode.Create);
                cryptoStream = new System.Security.Cryptography.CryptoStream(fileStream, aes.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
                cryptoStream.Write(buf, 0, bytes);
            }
            catch(Exception e) {
                m_lastError = e.Message;
                ret = false;
            }
            finally {
                // The crypto stream is closed before the file stream because closing it writes the
                // final padded block into the file.
                if(cryptoStream != null) {
                    cryptoStream.Close();
                }
                if(fileStream != null) {
                    fileStream.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// Rewrites the ini file with only the non-empty dates, as create_time= and valid_date=
        /// lines. When both are empty the file is deleted instead, so a later load finds neither.
        /// </summary>
        public bool SaveIni()
        {
            string iniPath = Path.Combine(m_dataDir, IniFileName);

            // Write
            if(!string.IsNullOrEmpty(CreateTime) || !string.IsNullOrEmpty(ValidDate)) {
                try {
                    StreamWriter sW = new StreamWriter(iniPath, false, Encoding.ASCII);

                    if(!string.IsNullOrEmpty(CreateTime)) {
                        string ct = string.Format("create_time={0}", CreateTime);
                        sW.WriteLine(ct);
                    }

                    if(!string.IsNullOrEmpty(ValidDate)) {
                        string vd = string.Format("valid_date={0}", ValidDate);
                        sW.WriteLine(vd);
                    }

                    sW.Close();
                }
                catch(Exception e) {
                    m_lastError = e.Message;
                    return false;
                }
            } else if(File.Exists(iniPath)) {
                File.Delete(iniPath);
            }

            // Success
            return true;
        }

        /// <summary>
        /// Posts sn and dev as a form body to register.php, and the random t value makes every
        /// request URL differ. The JSON reply's msg, or msg_zh when the current culture's language
        /// is Chinese, always goes into LastError. create_time and valid_date are taken whenever
        /// present, even on failure. Only result "success" stores the serial and returns true, and
        /// nothing is written to disk here.
        /// </summary>
        public bool NetworkInstall(string newSerialNum)
        {
            // Send query
            Random random = new Random();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(BaseUrl + "register.php?t=" + random.Next());
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            NameValueCollection query = HttpUtility.ParseQueryString(String.Empty);
            query.Add("sn", newSerialNum);
            query.Add("dev", DeviceID);

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(query.ToString());
            request.ContentLength = bytes.Length;

            try {
                using(Stream stream = request.GetRequestStream()) {
                    stream.Write(bytes, 0, bytes.Length);
                }

                // Result
                HttpWebResponse webReqResp = request.GetResponse() as HttpWebResponse;
                // Any other status leaves its description in LastError; exceptions from the
                // request or from missing JSON keys end in the catch and return false.
                if(webReqResp.StatusCode == HttpStatusCode.OK) {
                    StreamReader streamReader = new StreamReader(webReqResp.GetResponseStream(), System.Text.Encoding.UTF8);
                    string jsonString = streamReader.ReadToEnd();
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    var serverResponse = serializer.Deserialize<dynamic>(jsonString);
                    m_lastError = (string)serverResponse["msg"];

                    // For Chinese
                    if(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.Equals("zh")) {
                        m_lastError = (string)serverResponse["msg_zh"];
                    }

                    if(serverResponse.ContainsKey("create_time")) {
                        CreateTime = string.Copy((string)serverResponse["create_time"]);
                    }

                    if(serverResponse.ContainsKey("valid_date")) {
                        ValidDate = string.Copy((string)serverResponse["valid_date"]);
                    }

                    if(((string)serverResponse["result"]).Equals("success")) {
                        SerialNum = newSerialNum;
                        webReqResp.Close();
                        return true;
                    }
                } else {
                    m_lastError = webReqResp.StatusDescription;
                }
                webReqResp.Close();
            }
            catch(Exception e) {
                m_lastError = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Posts to identify.php with dev plus one field per counter item, named prefix, the year
        /// in four digits, '-', the month in two digits, and set to the item's count; prefix "u",
        /// year 7, month 3 gives "u0007-03". Returns null with LastError set when the holder can't
        /// be created.
        /// </summary>
        public HttpWebRequestHolder CreateIdenficationRequest(string prefix, UsageCounter counter)
        {
            Random random = new Random();
            string url = BaseUrl + "identify.php?t=" + random.Next();

            NameValueCollection query = HttpUtility.ParseQueryString(String.Empty);
            query.Add("dev", DeviceID);

            foreach(UsageCounter.Item item in counter.Items) {
                string key = string.Format("{0}{1}-{2}", prefix, item.Year.ToString("D4"), item.Month.ToString("D2"));
                string value = item.Count.ToString();
                query.Add(key, value);
            }

            HttpWebRequestHolder holder = new HttpWebRequestHolder();
            if(!holder.Create(url, query)) {
                m_lastError = holder.ErrorMessage;
                return null;
            }

            return holder;
        }

        /// <summary>
        /// Same pattern as the identification request, but a GET of version.txt with no fields.
        /// </summary>
        public HttpWebRequestHolder CreateVerCheckRequest()
        {
            string url = BaseUrl + "version.txt";

            HttpWebRequestHolder holder = new HttpWebRequestHolder();
            if(!holder.CreateGet(url)) {
                m_lastError = holder.ErrorMessage;
                return null;
            }
            return holder;
        }

        /// <summary>
        /// Returns true only when no SSL policy errors were reported, so a certificate with a name
        /// mismatch, a chain error or none at all is refused.
        /// </summary>
        public bool AcceptAllCert(System.Object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
