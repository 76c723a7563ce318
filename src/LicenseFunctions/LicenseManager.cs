/*
 * Tracks whether this machine may run the software by combining license records kept under
 * HKEY_CURRENT_USER with calls to a licence server's REST endpoints. The constructor sets Basic
 * authentication on a shared HttpClient and then calls UpdateLicenseStatus. That method requests a
 * trial when no license pair is stored, then maps LicenseCheck's result code onto the public
 * message, validity and type. LicenseCheck reads three registry records: a commercial key, an
 * offline activation and a trial. Each record is a plain value stored beside an encrypted copy,
 * and it counts only when the decrypted copy matches. Both public network methods block on an
 * async counterpart and return null when the request fails.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace LicenseFunctions
{
    public class LicenseManager
    {
        private const string consumerKey = "YOUR_CONSUMER_KEY";
        private const string consumerSecret = "YOUR_CONSUMER_SECRET";
        // The licence server; the setting MULTICHANNELASIORENDERER_LICENSE_SERVER can point elsewhere.
        private static readonly string hostUrl = Environment.GetEnvironmentVariable("MULTICHANNELASIORENDERER_LICENSE_SERVER") ?? "https://license-server.example";

        /// <summary>
        /// Shared by all requests, so the Basic authorization and Accept headers set in the
        /// constructor go with every call.
        /// </summary>
        private HttpClient client = new HttpClient();
        private string licenseKey = "";
        private string offlineActivationLicenseKey = "";
        /// <summary>
        /// Overwritten by UpdateLicenseStatus with the trial record's expiry, as LicenseCheck
        /// explains.
        /// </summary>
        private DateTime expireDate = DateTime.Now;
        private string licenseMessage = "";
        private bool licenseValid = false;

        private LicenseTypeEnum licenseType = LicenseTypeEnum.None;

        public string LicenseKey
        {
            get { return licenseKey; }
        }

        /// <summary>
        /// Formats the date only. After a check that finds no readable trial record, it shows the
        /// date of DateTime.MinValue.
        /// </summary>
        public string ExpreDate
        {
            get { return expireDate.ToString("yyyy-MM-dd"); }
        }

        public string LicenseMessage
        {
            get { return licenseMessage; }
        }

        public bool LicenseValid
        {
            get { return licenseValid; }
        }

        public LicenseTypeEnum LicenseType
        {
            get { return licenseType; }
        }

        private JavaScriptSerializer jsSerializer = new JavaScriptSerializer();

        /// <summary>
        /// Runs a full license check, which can include network calls and registry writes, so
        /// constructing an instance blocks until those finish.
        /// </summary>
        public LicenseManager()
        {
            // Set authorization header
            var byteArray = System.Text.Encoding.ASCII.GetBytes(consumerKey + ":" + consumerSecret);
            // The Basic credentials are the consumer key and secret joined by a colon,
            // ASCII-encoded and then Base64-encoded, as HTTP Basic expects.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));

            UpdateLicenseStatus();
        }

        public void UpdateLicenseStatus()
        {
            // Resetting first means a check that ends in -1 leaves the manager invalid with no
            // type, whatever an earlier call found.
            licenseValid = false;
            licenseType = LicenseTypeEnum.None;
            // If neither the commercial pair nor the trial pair is stored, a trial is requested.
            // The registry values it writes are what LicenseCheck reads next.
            if (IsLicenseStored() == false)
            {
                //no license found, activating trial mode!
                RequestTrialLicense();
            }

            // The out arguments write straight into the key, offline key and expiry fields, so
            // those fields change even when no license is valid.
            int licenseCheckState = LicenseCheck(out licenseKey, out offlineActivationLicenseKey, out expireDate);
            switch (licenseCheckState)
            {
                case -1:
                    licenseMessage = "No valid license available.";
                    break;
                case -2:
                    licenseMessage = "Your trial version expired.";
                    // An expired trial still records the type as Trial, so callers can tell it
                    // apart from having no license at all.
                    licenseType = LicenseTypeEnum.Trial;
                    break;
                case 1:
                    licenseMessage = "Trial version key: " + licenseKey + " Expires: " + expireDate.ToString("yyyy-MM-dd");
                    licenseValid = true;
                    licenseType = LicenseTypeEnum.Trial;
                    break;
                case 2:
                    licenseMessage = "Offline activated license key: " + offlineActivationLicenseKey;
                    licenseValid = true;
                    licenseType = LicenseTypeEnum.CommercialOfflineActivated;
                    break;
                // Code 0, a verified commercial key, lands here. LicenseCheck returns no value
                // other than the cases listed above.
                default:
                    licenseMessage = "Valid license active: " + licenseKey;
                    licenseValid = true;
                    licenseType = LicenseTypeEnum.Commercial;
                    break;
            }
        }



        #region registry

        /// <summary>
        /// Removes one value from the license subkey. A missing value or any registry error is
        /// ignored.
        /// </summary>
        private static void DeleteRegKey(string keyName)
        {
            try
            {
                var rk = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32);

                // create subkey if nonexistent
                var key = rk.CreateSubKey(@"SOFTWARE\MultichannelAsioRendererLicense");

                // DeleteValue throws when the value is absent, and the empty catch below absorbs
                // that.
                key.DeleteValue( keyName );

                key.Close();
                key.Dispose();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Stores value.ToString() as a string value. A null value returns early and leaves any
        /// existing entry in place, and registry errors are ignored.
        /// </summary>
        private static void SaveRegKey(string keyName, object value)
        {
            try
            {
                if (value == null)
                    return;

                var rk = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32);

                // create subkey if nonexistent
                var key = rk.CreateSubKey(@"SOFTWARE\MultichannelAsioRendererLicense");

                key.SetValue( keyName , value.ToString() );

                key.Close();
                key.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns defaultValue when the value is absent. If opening the key throws, value is still
        /// null and null is returned instead of defaultValue. Because CreateSubKey is used, even a
        /// read creates the subkey.
        /// </summary>
        private static Object LoadRegKey( string keyName, Object defaultValue)
        {
            Object value = null;
            try
            {
                var rk = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32);

                // create subkey if nonexistent
                var key = rk.CreateSubKey(@"SOFTWARE\MultichannelAsioRendererLicense");
                
                value = key.GetValue( keyName );

                key.Close();
                key.Dispose();

                if (value == null)
                    return defaultValue;
            }
            catch (Exception)
            {
            }
            return value;
        }

        #endregion

        #region Licenses
        #region "all licenses"
        /// <summary>
        /// Returns null for a non-success status, a network error or a body that cannot be
        /// deserialized.
        /// </summary>
        private async Task<Licenses> ListAllLicensesAsync()
        {
            //add a GET request for /wp-json/lmfwc/v2/licenses resource
            String requestIp = hostUrl + "/wp-json/lmfwc/v2/licenses";
            try
            {
                HttpResponseMessage response = await client.GetAsync((String)requestIp).ConfigureAwait(continueOnCapturedContext: false);

                if (response.IsSuccessStatusCode)
                {
                    String data = await response.Content.ReadAsStringAsync();
                    var result = jsSerializer.Deserialize<Licenses>(data);
                    return result as Licenses;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private Licenses ListAllLicenses()
        {
            var task = ListAllLicensesAsync();
            // Blocks the caller. The first await in the async method uses ConfigureAwait(false),
            // so its continuation does not need to resume on the blocked thread.
            task.Wait();
            return task.Result;
        }
        #endregion
        #region "license"
        /// <summary>
        /// The key is appended to the path as given. A non-success status or any error gives null.
        /// </summary>
        private async Task<License> RetrieveLicenseAsync(String licenseKey)
        {
            //add a GET request for /wp-json/lmfwc/v2/licenses/<license_key>
            String requestIp = hostUrl + "/wp-json/lmfwc/v2/licenses/" + licenseKey;
            try
            {

                HttpResponseMessage response = await client.GetAsync((String)requestIp).ConfigureAwait(continueOnCapturedContext: false);

                if (response.IsSuccessStatusCode)
                {
                    String data = await response.Content.ReadAsStringAsync();
                    var result = jsSerializer.Deserialize<License>(data);
                    return result as License;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private License RetrieveLicense(String licenseKey)
        {
            var task = RetrieveLicenseAsync(licenseKey);
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Activates a commercial key and records it locally. Keys starting with TR are the trial
        /// keys made by RequestTrialLicenseAsync, and they are refused without sending a request.
        /// </summary>
        private async Task<License> ActivateLicenseAsync(String licenseKey)
        {
            if (licenseKey.StartsWith("TR"))
                return null;

            String requestUrl = hostUrl + "/wp-json/lmfwc/v2/licenses/activate/" + licenseKey;
            try
            {
                HttpResponseMessage response = await client.GetAsync((String)requestUrl).ConfigureAwait(continueOnCapturedContext: false);

                if (response.IsSuccessStatusCode)
                {
                    String data = await response.Content.ReadAsStringAsync();
                    var result = jsSerializer.Deserialize<License>(data);

                    // The plain key and the encrypted "key fingerprint Active" string are exactly
                    // what CheckLicenseFromRegistry rebuilds and compares, so both writes are
                    // needed for the key to count. The key stored is the one the server echoes,
                    // not the argument.
                    string licenseKeyString = result.data.licenseKey;
                    string key = result.data.licenseKey + " " + FingerPrint.ValueLicense() + " Active";
                    SaveRegKey("LicenseKey", licenseKeyString);
                    SaveRegKey("LicenseKeyEncrypted", CryptographyHelper.Encrypt(key));

                    return result;
                }
            }
            catch (Exception E)
            {
                // Failures, including a response with no data, are written to the console and the
                // method returns null.
                Console.WriteLine(E.Message);
                Console.WriteLine(E.InnerException?.Message);
            }
            return null;
        }

        public License ActivateLicense(String licenseKey)
        {
            var task = ActivateLicenseAsync(licenseKey);
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Sends a PUT whose JSON body sets the license's source field to this machine's
        /// ValueLicense fingerprint. It returns the server's updated license, or null.
        /// </summary>
        private async Task<License> UpdateLicenseAsync(License license)
        {
            try
            {
                //add a PUT request for /wp-json/lmfwc/v2/licenses/<license_key>
                String requestUrl = hostUrl + "/wp-json/lmfwc/v2/licenses/" + license.data.licenseKey;
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, requestUrl);
                //the content field we want to update
                String jsonData = "{\"source\": \"" + FingerPrint.ValueLicense() + "\"}";

                request.Content = new StringContent(jsonData, System.Text.Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);
                //test the statusCode of the response in order to check if our request suceeded
                if (response.IsSuccessStatusCode)
                {
                    String data = await response.Content.ReadAsStringAsync();
                    license = jsSerializer.Deserialize<License>(data);
                    return license;
                }
            }
            catch (Exception)
            {
            }
            return null;

        }

        private License UpdateLicense(License license)
        {
            var task = UpdateLicenseAsync(license);
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Calls the same activate endpoint as ActivateLicenseAsync but skips the TR check and
        /// writes nothing to the registry. RequestTrialLicenseAsync stores the trial record itself.
        /// </summary>
        private async Task<License> ActivateTrialLicenseAsync(String licenseKey)
        {
            //add a GET request for /wp-json/lmfwc/v2/licenses/activate/<license_key>
            String requestIp = hostUrl + "/wp-json/lmfwc/v2/licenses/activate/" + licenseKey;
            try
            {
                HttpResponseMessage response = await client.GetAsync((String)requestIp).ConfigureAwait(continueOnCapturedContext: false);

                if (response.IsSuccessStatusCode)
                {
                    String data = await response.Content.ReadAsStringAsync();
                    var result = jsSerializer.Deserialize<License>(data);
                    return result;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// activates a trial license
        /// </summary>
        /// <param name="licenseKey"></param>
        /// <returns></returns>
        private License ActivateTrialLicense(String licenseKey)
        {
            var task = ActivateTrialLicenseAsync(licenseKey);
            task.Wait();
            return task.Result;
        }

        private async Task<License> DeactivateLicenseAsync(String licenseKey)
        {
            // Trial keys are refused here, just as in ActivateLicenseAsync.
            if (licenseKey.StartsWith("TR"))
                return null;

            try
            {
                // The local values are removed before the request, so the machine loses its
                // commercial license even if the server call fails.
                DeleteRegKey("LicenseKey");
                DeleteRegKey("LicenseKeyEncrypted");
                
                var requestIp = hostUrl + "/wp-json/lmfwc/v2/licenses/deactivate/" + licenseKey;

                HttpResponseMessage response = await client.GetAsync(requestIp).ConfigureAwait(continueOnCapturedContext: false);

                if (response.IsSuccessStatusCode)
                {
                    String data = await response.Content.ReadAsStringAsync();
                    var result = jsSerializer.Deserialize<License>(data);
                    return result;
                }
            }
            catch (Exception E)
            {
                Console.WriteLine(E.Message);
                Console.WriteLine(E.InnerException?.Message);
            }
            return null;
        }

        /// <summary>
        /// Deactivates a license key, which can be used to run the software on a new machine.
        /// </summary>
        /// <param name="licenseKey"></param>
        /// <returns></returns>
        public License DeactivateLicense(String licenseKey)
        {
            var task = DeactivateLicenseAsync(licenseKey);
            task.Wait();
            return task.Result;
        }
        #endregion

        /// <summary>
        /// Creates a trial key made of TR plus the machine's Value() fingerprint, expiring ten days
        /// ahead at noon and allowing one activation. It then stores the key and activates it.
        /// </summary>
        private async Task<License> RequestTrialLicenseAsync()
        {
            try
            {
                //add a POST request for the /wp-json/lmfwc/v2/licenses endpoint

                String requestUrl = hostUrl + "/wp-json/lmfwc/v2/licenses";
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, requestUrl);
                //set the content fields for the new licence
                DateTime expDate = DateTime.Now.AddDays(10);
                // The fixed time part makes the stored string split into exactly four
                // space-separated parts.
                string expiresString = expDate.ToString("yyyy-MM-dd 12:00:00");
                String jsonData = "{" +
                    "\"license_key\": \"TR" + FingerPrint.Value() + "\"," +
                     "\"expires_at\": \"" + expiresString + "\"," +
                    "\"status\": \"active\"," +
                    "\"times_activated_max\": 1, " +
                    "\"times_activated\": 1" +
                    "}";

                request.Content = new StringContent(jsonData, System.Text.Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);
                //test the statusCode of the response in order to check if our request suceeded
                if (response.IsSuccessStatusCode)
                {
                    String data = await response.Content.ReadAsStringAsync();
                    var result = jsSerializer.Deserialize<License>(data);
                    // Stored as "key expiry-date 12:00:00 today", the four-part layout
                    // CheckTrialLicenseFromRegistry parses. Today becomes the first last-seen
                    // date.
                    string key = result.data.licenseKey + " " + expiresString + " " + DateTime.Now.ToString("yyyy-MM-dd");
                    SaveRegKey("TrialLicenseKey", key);
                    SaveRegKey("TrialLicenseKeyEncrypted", CryptographyHelper.Encrypt(key));
                    // Runs synchronously inside the async method, so this call also waits on the
                    // activation request. Its result is not checked.
                    ActivateTrialLicense(result.data.licenseKey);
                    return result;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// requests a 10 day trial license
        /// </summary>
        /// <returns></returns>
        private License RequestTrialLicense()
        {
            var task = RequestTrialLicenseAsync();
            task.Wait();
            return task.Result;
        }
        #endregion

        #region OfflineActivation

        /// <summary>
        /// returns the license string of this machine used for offline activation.
        /// </summary>
        /// <returns></returns>
        public string GetOfflineActivationLicense()
        {
            // The OA prefix plus the Value() fingerprint identifies this machine.
            // ActivateOfflineLicense accepts only a key that decrypts to exactly this string.
            return "OA" + FingerPrint.Value();
        }

        /// <summary>
        /// return the activation key for the given license, which can be used on a offline machine!
        /// </summary>
        /// <param name="license"></param>
        /// <returns></returns>
        public string GetOfflineActivationKey(string license)
        {
            try
            {
                // Encrypting a machine string from GetOfflineActivationLicense produces the key
                // that ActivateOfflineLicense on that machine accepts. An encryption error gives
                // null.
                return CryptographyHelper.Encrypt(license);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// activates the license bound to the local hardware
        /// </summary>
        /// <param name="activationKey"></param>
        /// <returns></returns>
        public bool ActivateOfflineLicense(string activationKey)
        {
            //generate license string
            string offlineActivationLicense = GetOfflineActivationLicense();
            try
            {
                // A key that fails to decrypt, or that decrypts to another machine's string, is
                // rejected with false, and nothing is stored.
                string decryptedLicense = CryptographyHelper.Decrypt(activationKey);
                //check if the provided activation key was generated from the current machine
                if (!offlineActivationLicense.Equals(decryptedLicense))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            //activation key was valid so save it to registry
            SaveRegKey("OfflineActivationLicense", offlineActivationLicense);
            // This stored pair is what CheckOfflineActivationFromRegistry later compares.
            SaveRegKey("OfflineActivationKey", activationKey);
            return true;
        }

        /// <summary>
        /// checks the saved offline activation key from registry
        /// </summary>
        /// <param name="licenseKey"></param>
        /// <returns></returns>
        private bool CheckOfflineActivationFromRegistry(out string licenseKey)
        {
            licenseKey = null;
            try
            {
                string license = (string)LoadRegKey("OfflineActivationLicense", null);
                string key = (string)LoadRegKey("OfflineActivationKey", null);

                // The stored pair is compared with itself, not with a freshly computed
                // fingerprint. Decrypt runs before the null check, and if it throws on a missing
                // key, the catch returns false.
                string hash = CryptographyHelper.Decrypt(key);

                if (license == null || hash == null)
                {
                    return false;
                }

                int cmp = license.CompareTo(hash);
                if (cmp != 0)
                {
                    return false;
                }
                // On success the out key is the OA machine string, which UpdateLicenseStatus shows
                // in its message.
                licenseKey = license;

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        #endregion

        #region lokal_storage_only

        /// <summary>
        /// checks the saved license key from registry and compares the saved hardware ids against the current hardware ids
        /// </summary>
        /// <param name="licenseKey"></param>
        /// <returns></returns>
        private bool CheckLicenseFromRegistry(out string licenseKey)
        {
            licenseKey = null;
            try
            {
                string license = ((string)LoadRegKey("LicenseKey", null));
                // Rebuilds the string ActivateLicenseAsync encrypted, but with the current
                // fingerprint, so values copied from another machine no longer match. The
                // concatenation also makes license non-null even when LicenseKey is missing.
                license = license + " " + FingerPrint.ValueLicense() + " Active";
                string key = (string)LoadRegKey("LicenseKeyEncrypted", null);

                string hash = CryptographyHelper.Decrypt(key);

                if (license == null || hash == null)
                {
                    return false;
                }

                int cmp = license.CompareTo(hash);
                if (cmp != 0)
                {
                    return false;
                }

                // A TR key is rejected here, and IsLicenseStored also deletes such entries.
                if (license.StartsWith("TR"))
                    return false;

                // For example, key K with fingerprint F gives "K F Active", which splits into
                // three parts. The count is three only when neither the key nor the fingerprint
                // contains a space.
                string[] arr = license.Split(' ');

                if (arr.Length != 3)
                {
                    return false;
                }

                // arr[2] is the appended "Active", so a three-part string yields its first part as
                // the key.
                if (arr[2].CompareTo("Active") == 0)
                {
                    licenseKey = arr[0];
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns 0 for a valid trial, -2 when it has expired, -3 when the clock is earlier than
        /// the last recorded check, and -1 for a missing, mismatched or unparseable record. On 0 it
        /// also moves the last-seen date to today.
        /// </summary>
        private int CheckTrialLicenseFromRegistry(out string licenseKey, out DateTime expireDate)
        {
            licenseKey = null;
            expireDate = DateTime.MinValue;
            try
            {
                String license = (string)LoadRegKey("TrialLicenseKey", null);
                String key = (string)LoadRegKey("TrialLicenseKeyEncrypted", null);

                String hash = CryptographyHelper.Decrypt(key);

                if (license == null || hash == null)
                {
                    return -1;
                }

                int cmp = license.CompareTo(hash);
                if (cmp != 0)
                {
                    return -1;
                }

                String[] arr = license.Split(' ');

                // The four parts are the key, the expiry date, 12:00:00 and the last-seen date.
                if (arr.Length != 4)
                {
                    return -1;
                }

                licenseKey = arr[0];
                // The date and time parts are rejoined before parsing. A parse failure throws into
                // the catch and gives -1.
                expireDate = DateTime.Parse(arr[1] + " " + arr[2]);
                DateTime lastApp = DateTime.Parse(arr[3]);

                // Expiry is checked first, so an expired trial reports -2 even if the clock was
                // also turned back.
                if (DateTime.Now > expireDate)
                {
                    return -2;
                }
                // The last-seen date parses as midnight, so any check on or after that day passes.
                // Only a clock set before that day gives -3.
                if (DateTime.Now < lastApp)
                {
                    return -3;
                }
                // Re-saving with today's date on every valid check moves forward the date that the
                // -3 test compares against.
                string d = arr[0] + " " + arr[1] + " " + arr[2] + " " + DateTime.Now.ToString("yyyy-MM-dd");
                SaveRegKey("TrialLicenseKey", d);
                SaveRegKey("TrialLicenseKeyEncrypted", CryptographyHelper.Encrypt(d));

            }
            catch (Exception)
            {
                return -1;
            }
            return 0;
        }
        #endregion

        /// <summary>
        /// Runs all three registry checks before deciding, so the trial record is refreshed and
        /// expireDate is set from it even when a commercial or offline license wins. The priority
        /// is commercial (0), then offline (2), then a valid trial (1), then an expired trial (-2).
        /// A trial result of -3 or -1 falls through to -1.
        /// </summary>
        private int LicenseCheck(out string licenseKey, out string offlineLicenseKey, out DateTime expireDate)
        {
            // This MaxValue default is always replaced by the trial check, which sets MinValue or
            // the parsed expiry.
            expireDate = DateTime.MaxValue;
            licenseKey = null;
            string trialLicenseKey = null;

            //check registry for valid registered license (state is always correct)
            bool offlinecheck = CheckOfflineActivationFromRegistry(out offlineLicenseKey);
            bool check = CheckLicenseFromRegistry(out licenseKey);
            int trialCheck = CheckTrialLicenseFromRegistry(out trialLicenseKey, out expireDate);

            if (check)
            {
                return 0; // registered license is always valid!
            }

            if (offlinecheck)
            {
                return 2; // offline license is always valid!
            }
            // otherwise check if trial license has been stored
            if (trialCheck == 0)
            {
                licenseKey = trialLicenseKey;
                return 1; // valid trial license found
            }
            else if (trialCheck == -2)
            {
                licenseKey = trialLicenseKey;
                return -2; // trial expired, locked mode!
            }


            return -1; // no valid license found    
        }

        /// <summary>
        /// Decides whether a trial must be requested, returning true when the commercial pair or
        /// the trial pair exists. Offline activation values are not read, so a machine with only an
        /// offline activation still goes on to request a trial.
        /// </summary>
        private bool IsLicenseStored()
        {
            string trialLicenseKey = (string)LoadRegKey("TrialLicenseKey", null);
            string encTrialLicenseKey = (string)LoadRegKey("TrialLicenseKeyEncrypted", null);
            string licenseKey = ((string)LoadRegKey("LicenseKey", null));
            
            if (licenseKey != null)
            {
                // A TR key in the commercial slot is cleared along with its encrypted copy and
                // counts as nothing stored.
                if (licenseKey.StartsWith("TR"))
                {
                    DeleteRegKey("LicenseKey");
                    DeleteRegKey("LicenseKeyEncrypted");
                    return false;
                }
            }

            // Read after any deletion above, so a cleared pair is not counted.
            string encLicenseKey = (string)LoadRegKey("LicenseKeyEncrypted", null);
            return ((licenseKey != null && encLicenseKey != null) || (trialLicenseKey != null && encTrialLicenseKey != null));
        }
    }
}
