/*
 * Holds license records: Licenses carries a success flag with an array of LicenseData, while
 * License carries one LicenseData. LicenseData can render itself as name-value text.
 */
namespace LicenseFunctions {
    /// <summary>
    /// Holds a success flag with any number of records, unlike License, which holds one record and
    /// whose flag may be null.
    /// </summary>
    public class Licenses {
        public bool success {
            get;
            set;
        }
        public LicenseData[] data {
            get;
            set;
        }
    }
    public class License {
        public bool? success {
            get;
            set;
        }
        public LicenseData data {
            get;
            set;
        }
    }
    public class LicenseData {

        public int? id { get; set; }
        /// <summary>
        /// These members are typed object, so they accept a value of any type, and ToString prints
        /// them through their own ToString.
        /// </summary>
        public object orderId { get; set; }
        public object productId { get; set; }
        public int? userId { get; set; }
        public string licenseKey { get; set; }
        public string expiresAt { get; set; }
        public string validFor { get; set; }
        public string source { get; set; }
        public int? status { get; set; }
        public object timesActivated { get; set; }
        public int? timesActivatedMax { get; set; }
        public string createdAt { get; set; }
        public int? createdBy { get; set; }
        public object updatedAt { get; set; }
        public object updatedBy { get; set; }
        /// <summary>
        /// Builds one "name: value" line per member, each ending in CRLF. An absent value prints as
        /// empty: a null int? gives an empty string, and a null object gives null through ?., which
        /// concatenation treats as empty. For example, a null id yields "id: \r\n".
        /// </summary>
        public override string ToString() {
            return
                "id: " + id.ToString() + "\r\n" +
                "orderId: " + orderId?.ToString() + "\r\n" +
                "productId: " + productId?.ToString() + "\r\n" +
                "userId: " + userId.ToString() + "\r\n" +
                "licenseKey: " + licenseKey + "\r\n" +
                "expiresAt: " + expiresAt + "\r\n" +
                "validFor: " + validFor + "\r\n" +
                "source: " + source + "\r\n" +
                "status: " + status.ToString() + "\r\n" +
                "timesActivated: " + timesActivated?.ToString() + "\r\n" +
                "timesActivatedMax: " + timesActivatedMax.ToString() + "\r\n" +
                "createdAt: " + createdAt + "\r\n" +
                "createdBy: " + createdBy.ToString() + "\r\n" +
                "createdAt: " + createdAt + "\r\n" +
                "updatedAt: " + updatedAt?.ToString() + "\r\n" +
                "updatedBy: " + updatedBy?.ToString() + "\r\n";
        }
    }

}
