/*
 * Reports the outcome of a validation as an error code plus an extension type. The base class
 * answers false to both Is_..._Error queries, with empty outputs. Each internal subclass fixes its
 * error code in its constructor and overrides just one query, which returns true with its extra
 * data, so callers can ask a base reference without casting.
 */
using System;
using System.Runtime.Serialization;

namespace Recorder.Plugins
{
    [DataContract]
    public class ValidationResult
    {
        public ValidationResult(ValidationErrorCode error, ExtensionType extType = ExtensionType.None)
        {
            this.ValidationError = error;
            this.ExtensionType = extType;
        }

        [DataMember(Name = "validationError")]
        public ValidationErrorCode ValidationError { get; private set; }

        [DataMember(Name = "extensionType")]
        public ExtensionType ExtensionType { get; private set; }

        public virtual bool Is_JavaExtensionRequired_Error(out string out_jrePath)
        {
            out_jrePath = String.Empty;
            return false;
        }

        public virtual bool Is_RemoteDriverVersionMismatch_Error(out string out_localVersion, out string[] out_remoteVersions)
        {
            out_localVersion = String.Empty;
            // The local version comes back as an empty string, but the remote list comes back
            // null, so callers should check the return value before iterating it.
            out_remoteVersions = null;
            return false;
        }

        public virtual string ToJsonString() { return MiscTools.ObjectToJsonString(this); }
    }


    [DataContract]
    internal class ValidationResult_JavaExtensionRequired : ValidationResult
    {
        /// <summary>
        /// Private fields marked DataMember are still part of the data contract, so the path
        /// travels under "jrePath" alongside the base members.
        /// </summary>
        [DataMember(Name = "jrePath")]
        private string _jrePath;

        public ValidationResult_JavaExtensionRequired(string jrePath)
            : base(ValidationErrorCode.GenericExtensionRequired, ExtensionType.JavaBridge)
        {
            _jrePath = jrePath;
        }

        public override bool Is_JavaExtensionRequired_Error(out string out_jrePath)
        {
            out_jrePath = _jrePath;
            return true;
        }

        public override string ToJsonString() { return MiscTools.ObjectToJsonString(this); }
    }


    [DataContract]
    internal class ValidationResult_RemoteVersionMismatch : ValidationResult
    {
        [DataMember(Name = "localVersion")]
        private string _localVersion;

        [DataMember(Name = "remoteVersions")]
        private string[] _remoteVersions;

        /// <summary>
        /// The error code is fixed to RemoteDriverVersionMismatch while the extension type comes
        /// from the caller; the versions array reference is stored as given, not copied.
        /// </summary>
        public ValidationResult_RemoteVersionMismatch(ExtensionType extType, string localVersion, string[] remoteVersions)
            : base(ValidationErrorCode.RemoteDriverVersionMismatch, extType)
        {
            _localVersion = localVersion;
            _remoteVersions = remoteVersions;
        }

        public override bool Is_RemoteDriverVersionMismatch_Error(out string out_localVersion, out string[] out_remoteVersions)
        {
            out_localVersion = _localVersion;
            out_remoteVersions = _remoteVersions;
            return true;
        }

        public override string ToJsonString() { return MiscTools.ObjectToJsonString(this); }
    }
}
