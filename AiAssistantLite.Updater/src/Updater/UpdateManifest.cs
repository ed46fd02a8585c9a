/*
 * Carries an update's version, MSI URL and SHA-256 value, which DataContract serialization maps to
 * the member names version, msiUrl and sha256.
 */
using System;
using System.Runtime.Serialization;

namespace AiAssistantLite.Updater
{
    [DataContract]
    internal sealed class UpdateManifest
    {
        [DataMember(Name = "version")]
        public string Version { get; set; }

        [DataMember(Name = "msiUrl")]
        public string MsiUrl { get; set; }

        [DataMember(Name = "sha256")]
        public string Sha256 { get; set; }
    }
}
