/*
 * Defines the XML-serializable configuration tree and the static holder it is read through.
 * XmlSerializer maps child elements by the names in the XmlElement attributes, and a missing
 * element leaves its property null. AppSetting.Config is the shared instance: DomainService
 * overwrites domain and URL fields on it and MenuViewModel reads domain and Api.menuUrl from it.
 */
using System.Xml.Serialization;
namespace tougou_core.Configuration
{
    public class AppSetting
    {
        /// <summary>
        /// Starts null; DomainService and MenuViewModel dereference it without checks, so it must
        /// be assigned before they run.
        /// </summary>
        public static Configuration Config { get; set; }
    }

    /// <summary>
    /// XML element names are case-sensitive, so the file must use these exact spellings, such as
    /// baseUrl.
    /// </summary>
    [XmlRoot(ElementName = "configuration")]
    public class Configuration
    {
        [XmlElement(ElementName = "env")]
        public string env { get; set; }
        [XmlElement(ElementName = "domain")]
        public string domain { get; set; }
        [XmlElement(ElementName = "baseUrl")]
        public string baseUrl { get; set; }
        [XmlElement(ElementName = "rootUrl")]
        public string rootUrl { get; set; }
        [XmlElement(ElementName = "baseTopPageUrl")]
        public string baseTopPageUrl { get; set; }
        [XmlElement(ElementName = "topPageUrl")]
        public string topPageUrl { get; set; }
        [XmlElement(ElementName = "requestTypeUrl")]
        public string requestTypeUrl { get; set; }
        [XmlElement(ElementName = "deviceCode")]
        public string deviceCode { get; set; }
        [XmlElement(ElementName = "headerJwtokenKey")]
        public string headerJwtokenKey { get; set; }
        [XmlElement(ElementName = "headerUserAgent")]
        public string headerUserAgent { get; set; }
        [XmlElement(ElementName = "headerAuth")]
        public string headerAuth { get; set; }
        [XmlElement(ElementName = "certificateKey")]
        public string certificateKey { get; set; }
        [XmlElement(ElementName = "certificateValue")]
        public string certificateValue { get; set; }
        [XmlElement(ElementName = "iosStoreUrl")]
        public string iosStoreUrl { get; set; }
        [XmlElement(ElementName = "iosSimulatorStoreUrl")]
        public string iosSimulatorStoreUrl { get; set; }
        [XmlElement(ElementName = "deepLink")]
        public string deepLink { get; set; }
        /// <summary>
        /// When the api element is missing this stays null, and DomainService's Api.menuUrl
        /// assignment would then throw.
        /// </summary>
        [XmlElement(ElementName = "api")]
        public Api Api { get; set; }
        [XmlElement(ElementName = "welraVex")]
        public WelraVex WelraVex { get; set; }
        [XmlElement(ElementName = "forU")]
        public ForU ForU { get; set; }
    }

    /// <summary>
    /// XmlRoot here applies only if Api is serialized on its own; as a member of Configuration the
    /// XmlElement name on that property decides the element.
    /// </summary>
    [XmlRoot(ElementName = "api")]
    public class Api
    {
        [XmlElement(ElementName = "loginUrl")]
        public string loginUrl { get; set; }
        [XmlElement(ElementName = "menuUrl")]
        public string menuUrl { get; set; }
        [XmlElement(ElementName = "versionUrl")]
        public string versionUrl { get; set; }
        [XmlElement(ElementName = "forgetPassUrl")]
        public string forgetPassUrl { get; set; }
        [XmlElement(ElementName = "getUserInfoUrl")]
        public string getUserInfoUrl { get; set; }
        [XmlElement(ElementName = "getContractIdByEmailUrl")]
        public string getContractIdByEmailUrl { get; set; }
        [XmlElement(ElementName = "getOTPUrl")]
        public string getOTPUrl { get; set; }
        [XmlElement(ElementName = "changeEmailUrl")]
        public string changeEmailUrl { get; set; }
        [XmlElement(ElementName = "resetPass")]
        public string resetPass { get; set; }
        [XmlElement(ElementName = "msg")]
        public string msg { get; set; }
    }

    [XmlRoot(ElementName = "welraVex")]
    public class WelraVex
    {
        [XmlElement(ElementName = "pwKeyRender")]
        public string pwKeyRender { get; set; }
        [XmlElement(ElementName = "pw3gAuthUser")]
        public string pw3gAuthUser { get; set; }
        [XmlElement(ElementName = "pw3gAuthPass")]
        public string pw3gAuthPass { get; set; }
        [XmlElement(ElementName = "pwurltext")]
        public string pwurltext { get; set; }
        [XmlElement(ElementName = "userAgent")]
        public string userAgent { get; set; }
    }

    /// <summary>
    /// Has no members, so a forU element deserializes to an empty object and any child content is
    /// ignored.
    /// </summary>
    [XmlRoot(ElementName = "forU")]
    public class ForU
    {
    }
}
