/*
 * Carries an interview's outcome and data, and protects its parts with keyed signatures.
 * ToSignableData joins selected metadata fields into one string. The Sign extension signs that
 * string into InterviewMetadataSignature, and signs the closed answers, open answers, paradata and
 * resume data separately. A part's signature is left null when the part is null or empty. Sign
 * does not touch the audit log, original sample or original quota signatures.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Newtonsoft.Json;
using TordeRia.Nfield.Signing;

namespace TordeRia.Nfield.Models
{
    /// <summary>
    /// Marked both for runtime serialization and for Json.NET. Json.NET writes the byte-array
    /// properties as base64 strings.
    /// </summary>
    [Serializable]
    [JsonObject]
    public class InterviewResult : ISignable
    {
         /// <summary>
         /// DomainId, PartialSyncDone, IsModified, SurveyETag, IsSuccessfullySynced and the large
         /// data parts are left out of ToSignableData. Changing them does not change
         /// InterviewMetadataSignature.
         /// </summary>
         public string DomainId { get; set; }
         public string InterviewId { get; set; }
         public string SurveyId { get; set; }
         public int Reason { get; set; }
         /// <summary>
         /// Resume data is signed as raw bytes by Sign. If it is null or empty, ResumeDataSignature
         /// becomes null.
         /// </summary>
         [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
         public byte[] ResumeData { get; set; }
         [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
         public byte[] ResumeDataSignature { get; set; }
         public string InterviewerId { get; set; }
         public bool PartialSyncDone { get; set; }
         public bool IsTest { get; set; }
         public bool IsModified { get; set; }
         public string SamplingPointId { get; set; }
         public string AddressId { get; set; }
         public DateTime? LastContactDate { get; set; }
         public bool IsIntermediate { get; set; }      // True when this interview result is only a change, not a real ending
         public long? SurveyETag { get; set; }
         public string QuotaLevels { get; set; }
         [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
         public string ParaData { get; set; }

         public bool IsSuccessfullySynced { get; set; }

         public string AuditLog { get; set; }
         public byte[] AuditLogSignature { get; set; }
         public string OriginalSample { get; set; }
         public byte[] OriginalSampleSignature { get; set; }
         public string OriginalQuota { get; set; }
         public byte[] OriginalQuotaSignature { get; set; }

        /// <summary>
        /// Builds the string that the metadata signature covers. The fields are joined with no
        /// separators. For example, SurveyId "s1", InterviewId "7", InterviewerId "i", Reason 2,
        /// IsTest false, no sampling point, IsIntermediate false and null QuotaLevels give
        /// "s17i2FalseFalse".
        /// </summary>
        public string ToSignableData()
        {
            var sampleRecord = string.Empty;
            // The sample part is added only when SamplingPointId is set; otherwise AddressId and
            // LastContactDate do not affect the signature. The invariant culture keeps the date
            // text the same on every machine.
            if (!string.IsNullOrEmpty(SamplingPointId))
            {
                sampleRecord =
                    "{0}{1}{2}".FormatInvariant(
                        StringExtensions.NullAsEmpty(SamplingPointId),
                        StringExtensions.NullAsEmpty(AddressId),
                        LastContactDate.HasValue ? LastContactDate.Value.ToString(CultureInfo.InvariantCulture) : ""
                        );
            }

            // The order and formatting are fixed. Changing either changes the string, so
            // signatures made earlier would no longer verify.
            return
                "{0}{1}{2}{3}{4}{5}{6}{7}".FormatInvariant(
                StringExtensions.NullAsEmpty(SurveyId),
                StringExtensions.NullAsEmpty(InterviewId),
                StringExtensions.NullAsEmpty(InterviewerId),
                StringExtensions.NullAsEmpty(Reason.ToString(CultureInfo.InvariantCulture)),
                StringExtensions.NullAsEmpty(IsTest.ToString(CultureInfo.InvariantCulture)),
                sampleRecord,
                StringExtensions.NullAsEmpty(IsIntermediate.ToString(CultureInfo.InvariantCulture)),
                StringExtensions.NullAsEmpty(QuotaLevels));
        }

        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public byte[] InterviewMetadataSignature { get; set; }
        /// <summary>
        /// Each answer-data string has a paired signature below, which Sign fills from the UTF-16
        /// bytes of the string.
        /// </summary>
        public string ClosedAnswerData { get; set; }
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public byte[] ClosedAnswerDataSignature { get; set; }
        public string OpenEndedAnswerData { get; set; }
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public byte[] OpenEndedAnswerDataSignature { get; set; }
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public byte[] ParaDataSignature { get; set; }
    }

    public static class InterviewResultExtensions
    {
        /// <summary>
        /// Fills five signatures with the same key. The metadata signature covers ToSignableData,
        /// and each data part is signed on its own, so one part can be checked without the others.
        /// </summary>
        public static void Sign(this InterviewResult interviewResult, IDataSigner signer, byte[] key)
        {
            Ensure.ArgumentNotNull(interviewResult, "interviewResult");
            Ensure.ArgumentNotNull(signer, "signer");

            // The ISignable overload is chosen because InterviewResult implements ISignable, so
            // this signs the ToSignableData output.
            interviewResult.InterviewMetadataSignature = signer.Sign(key, interviewResult);

            // Strings go through the string overload and ResumeData through the byte overload.
            // Null or empty input assigns null, which also clears any signature set earlier.
            interviewResult.ClosedAnswerDataSignature = GetSignature(interviewResult.ClosedAnswerData, signer, key);
            interviewResult.OpenEndedAnswerDataSignature = GetSignature(interviewResult.OpenEndedAnswerData, signer, key);
            interviewResult.ParaDataSignature = GetSignature(interviewResult.ParaData, signer, key);
            interviewResult.ResumeDataSignature = GetSignature(interviewResult.ResumeData, signer, key);
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream so the signer's stream overload is used. Null or
        /// zero-length input gives null instead of a signature of empty data.
        /// </summary>
        static byte[] GetSignature(byte[] toSign, IDataSigner signer, byte[] key)
        {
            if (toSign == null || toSign.Length == 0)
            {
                return null;
            }
            // The using block disposes the stream as soon as the signature is computed.
            using (var data = new System.IO.MemoryStream(toSign))
            {
                return signer.Sign(key, data);
            }
        }

        /// <summary>
        /// Encodes with Encoding.Unicode, which is UTF-16 little-endian with two bytes per char, so
        /// "ab" becomes 4 bytes. A verifier must encode the same way to get a match.
        /// </summary>
        static byte[] GetSignature(string toSign, IDataSigner signer, byte[] key)
        {
            if (toSign.IsNullOrEmpty())
            {
                return null;
            }
            return GetSignature(
                System.Text.Encoding.Unicode.GetBytes(toSign),
                signer,
                key);
        }
    }
}
